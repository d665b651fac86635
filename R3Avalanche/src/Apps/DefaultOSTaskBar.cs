/*
 * Shows one skinned button per application window reported by an IAppWindowManager and lets the
 * user activate, restore, maximize, minimize or close those windows from the bar. Manager events
 * are mapped to a handler and run through GuiThreadInvoker, and the handlers keep three
 * dictionaries in step with the buttons in buttonPanel. A right click stores the clicked button in
 * appMenu.Tag, and the menu item handlers read the target window back from it. SimulatedOS must be
 * set before any button or menu click, since those handlers read simOS.IsPaused and do nothing
 * while it is paused.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using ComponentFactory.Krypton.Toolkit;

using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Types;
using R3.Avalanche.Controls;
using R3.Avalanche.SimApp;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps {	
    public partial class DefaultOSTaskBar : UserControl, IAppWindowsListUI {
		/// <summary>
		/// Shared signature of the four window event handlers, so the switch can pick one and a
		/// single invocation path runs it.
		/// </summary>
		private delegate void AppWindowMethod(IAppWindow window);
		
		private IAppWindowManager windowManager;
		/// <summary>
		/// The three lookups are filled together in handleWindowOpened and emptied together in
		/// handleWindowClosed, so a window id and its button always appear in all of them or in
		/// none.
		/// </summary>
		private readonly Dictionary<string, IAppWindow> windowPerId = new Dictionary<string, IAppWindow>();
	    private readonly Dictionary<string, SkinButton> buttonLookupPerWindow = new Dictionary<string, SkinButton>();
	    private readonly Dictionary<SkinButton, string> windowLookupPerButton = new Dictionary<SkinButton, string>();
		private ButtonSkin appButtonSkin;
		private TableLayoutPanel buttonPanel;
	    private PictureBox pictureBox1;
	    private ISimulatedOsStateLookup simOS;
	    /// <summary>
	    /// Serializes event dispatch with the click and menu handlers.
	    /// </summary>
	    private readonly object syncRoot = new object();
		private KryptonContextMenu appMenu;
		private KryptonContextMenuItems appMenuItems;
		private KryptonContextMenuItem restoreMenuItem;
		private KryptonContextMenuItem moveMenuItem;
		private KryptonContextMenuItem maximizeMenuItem;
		private KryptonContextMenuItem minimizeMenuItem;
		private KryptonContextMenuSeparator appMenuSeparator1;
		private KryptonContextMenuItem closeMenuItem;

		public DefaultOSTaskBar() {
			InitializeComponent();

			// With no buttons yet, this clears the designer's six column styles and sets the
			// column count to zero.
			updateTaskListBounds();
		}

	    public ISimulatedOsStateLookup SimulatedOS {
            get { return simOS; }
            set { simOS = value; }
        }

		/// <summary>
		/// Detaches from the previous manager before attaching to the new one, so a replaced
		/// manager no longer drives this bar; assigning null only detaches.
		/// </summary>
		public IAppWindowManager WindowManager {
			get { return windowManager; }
			set {
				if (windowManager != null) {
					windowManager.WindowManagerEvents -= onWindowManagerEvents;
				}
				
				windowManager = value;
				
				if (windowManager != null) {
					windowManager.WindowManagerEvents += onWindowManagerEvents;
				}
			}
		}

		/// <summary>
		/// Event types other than the four listed are ignored. The lock covers only choosing the
		/// handler and passing it to GuiThreadInvoker, and an exception from the handler is logged
		/// rather than propagated.
		/// </summary>
		private void onWindowManagerEvents(object sender, AppWindowManagerEventArgs args) {
			lock (syncRoot) {
				AppWindowMethod methodToExecute = null;
				
				switch (args.EventType) {
					case AppWindowManagerEventType.WindowOpened:			methodToExecute = handleWindowOpened;			break;
					case AppWindowManagerEventType.WindowClosed:			methodToExecute = handleWindowClosed;			break;
					case AppWindowManagerEventType.WindowActivated:			methodToExecute = handleWindowActivated;		break;
					case AppWindowManagerEventType.WindowCaptionChanged:	methodToExecute = handleWindowCaptionChanged;	break;
				}
				
				if (methodToExecute != null) {
					GuiThreadInvoker.CallSafely(this, () => {
						try {
							methodToExecute(args.AppWindow);
						} catch (Exception exc) {
							Devel.CriticalWriteException(exc);
						}
					});
				}
			}
		}

		/// <summary>
		/// A null result tells callers that the window has no button, and they skip their work.
		/// </summary>
		private SkinButton findButton(IAppWindow window) {
		    return buttonLookupPerWindow.ContainsKey(window.UniqueWindowId) ? buttonLookupPerWindow[window.UniqueWindowId] : null;
		}

	    /// <summary>
	    /// Returns null for a button that was never registered.
	    /// </summary>
	    private IAppWindow findWindow(SkinButton button) {
	        if (windowLookupPerButton.ContainsKey(button)) {
	            var id = windowLookupPerButton[button];
	            return windowPerId[id];
	        }
	
	        return null;
	    }

	    private void handleWindowOpened(IAppWindow window) {
			SkinButton button = findButton(window);
			
			// A repeated open event for a known window id adds no second button and only reselects
			// the existing one.
			if (button == null) {
				button = new SkinButton();

			    var glyph = new ButtonGlyph();
				button.Text = abbreviateCaption(window.WindowCaption ?? "");
				// Windows of this type supply their icon as bytes, which are converted to a
				// bitmap; if conversion fails the error is logged and the glyph has no image.
				if (window is HostedAppWindowInAppDomain) {
					Image img = null;
					try {
						byte[] imageBytes = ((HostedAppWindowInAppDomain) window).IconImageAsByteArray;
						if (imageBytes != null) {
							img = ImageUtils.GetBitmapFromImageData(imageBytes);
						}
					} catch (Exception exception) {
						Devel.CriticalWriteException(exception);
					}
					glyph.UpImage = img;
				} else {
					glyph.UpImage = window.IconImageMedium;
				}
				button.Glyph = glyph;
				button.Skin = appButtonSkin;
				button.Size = new Size(150, 41);
				button.Font = buttonPanel.Font;
				button.GlyphAlign = GlyphAlignment.FlushLeft;
				button.Inset = 6;
				button.GlyphTextGap = 4;
				button.ForeColor = Color.White;
				// Sticky down state lets updateSelectedButton show the selected window as a
				// pressed button.
				button.StickyDownState = true;
				button.MouseClick += handleAppButtonMouseClick;

				buttonPanel.Controls.Add(button);
				buttonPanel.PerformLayout();
				
				string windowId = window.UniqueWindowId;
				
				windowPerId[windowId] = window;
				buttonLookupPerWindow[windowId] = button;
				windowLookupPerButton[button] = windowId;
				
				button.Click += handleTaskButtonClick;

				// Runs after the button is added, so the column widths are computed for the new
				// button count.
				updateTaskListBounds();
			}

			updateSelectedButton(button);
		}

		/// <summary>
		/// Only right clicks open the menu, with entries enabled by window state; for example, a
		/// maximized window gets Restore and Minimize but not Maximize. The Tag tells the menu item
		/// handlers which button was clicked.
		/// </summary>
		private void handleAppButtonMouseClick(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right) {
				var curButton = sender as SkinButton;
				if (curButton != null) {
					IAppWindow window = findWindow((SkinButton) sender);

					moveMenuItem.Enabled = false;
					restoreMenuItem.Enabled = (window.WindowState != FormWindowState.Normal);
					minimizeMenuItem.Enabled = !(window.WindowState == FormWindowState.Minimized);
					maximizeMenuItem.Enabled = !(window.WindowState == FormWindowState.Maximized);

					appMenu.Tag = curButton;
					appMenu.Show(curButton.PointToScreen(new Point(0, 0)), KryptonContextMenuPositionH.Before, KryptonContextMenuPositionV.Above);
				}
			}
		}

		/// <summary>
		/// A left click brings the window forward unless the simulation is paused; any exception,
		/// including one from an unregistered button, is only logged.
		/// </summary>
		private void handleTaskButtonClick(object sender, EventArgs e) {
			lock (syncRoot) {
				if (!simOS.IsPaused) {
                    try
                    {
						findWindow((SkinButton) sender).MakeActiveAndVisible();
					} catch (Exception exc) {
                        Devel.DebugWriteLine("Error on App Button click: " + exc.Message);
                    }
                }
			}
		}

		/// <summary>
		/// Every control in the panel is cast to SkinButton, so the panel must hold only task
		/// buttons; passing null releases all of them.
		/// </summary>
		private void updateSelectedButton(SkinButton selectedButton) {
			foreach (SkinButton button in buttonPanel.Controls) {
				button.SetDownState(button == selectedButton);
			}
		}

		/// <summary>
		/// An index past the end deselects every button.
		/// </summary>
		private void updateSelectedButton(int index) {
			if (index < buttonPanel.Controls.Count) {
				updateSelectedButton((SkinButton) buttonPanel.Controls[index]);
			} else {
				updateSelectedButton((SkinButton) null);
			}
		}

		public void handleWindowClosed(IAppWindow window) {
            var button = findButton(window);
			if (button != null) {
			    button.Glyph = null;
				
				// The index is taken before removal so that selection moves to the left neighbour.
				// For example, closing index 2 selects index 1, while closing index 0 selects the
				// button that shifts into slot 0, or none if the panel is now empty.
				int index = buttonPanel.Controls.IndexOf(button);
				
				buttonPanel.Controls.Remove(button);

				button.MouseClick -= handleAppButtonMouseClick;
				
				string windowId = window.UniqueWindowId;
				
				windowPerId.Remove(windowId);
			    buttonLookupPerWindow.Remove(windowId);
			    windowLookupPerButton.Remove(button);

				if (index > 0) {
					updateSelectedButton(index - 1);
				} else {
					updateSelectedButton(0);
				}

				updateTaskListBounds();
			}
		}

		/// <summary>
		/// Each column gets the panel width divided by the button count, capped at 160. With a
		/// width of 742, three buttons give 247, which is capped to 160, and six buttons give 123.
		/// With zero buttons the loop does not run, so no division happens.
		/// </summary>
		private void updateTaskListBounds() {
			buttonPanel.SuspendLayout();
			int numControls = buttonPanel.Controls.Count;
			buttonPanel.ColumnStyles.Clear();
			for (int i = 0; i < numControls; ++i) {
			    var width = Math.Min(buttonPanel.Width / numControls, 160);
                buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, width));
			}

			buttonPanel.ColumnCount = numControls;
			
			buttonPanel.ResumeLayout(true);
			buttonPanel.Refresh();
		}


		private void handleWindowActivated(IAppWindow window) {
            var button = findButton(window);
			if (button != null) {
				updateSelectedButton(button);
			}
		}
		
		private void handleWindowCaptionChanged(IAppWindow window) {
			var button = findButton(window);
			if (button != null) {
				button.Text = abbreviateCaption(window.WindowCaption);
			}
		}
		
		/// <summary>
		/// Captions longer than 23 characters become their first 20 characters plus "...", which is
		/// 23 characters in total. A caption of exactly 23 characters is kept as it is.
		/// </summary>
		private static string abbreviateCaption(string caption) {
			if (caption.Length > 23) {
				return caption.Substring(0, 20) + "...";
			} else {
				return caption;
			}
		}

		/// <summary>
		/// The window is activated before its state is set. The handler does nothing while paused
		/// or when the menu carries no button, and failures are only logged.
		/// </summary>
		private void restoreMenuItem_Click(object sender, EventArgs e) {
			lock (syncRoot) {
				if (!simOS.IsPaused) {
					if (appMenu.Tag != null) {
						var button = appMenu.Tag as SkinButton;
						if (button != null) {
							try {
								IAppWindow window = findWindow(button);
								window.MakeActiveAndVisible();
								window.WindowState = FormWindowState.Normal;
							} catch (Exception exc) {
								Devel.DebugWriteLine("Error on App Button click: " + exc.Message);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as restore, but sets the window to Maximized.
		/// </summary>
		private void maximizeMenuItem_Click(object sender, EventArgs e) {
			lock (syncRoot) {
				{ if (!simOS.IsPaused && appMenu.Tag != null) {
					  var button = appMenu.Tag as SkinButton;
					  if (button != null) {
						  try {
							  IAppWindow window = findWindow(button);
							  window.MakeActiveAndVisible();
							  window.WindowState = FormWindowState.Maximized;
						  } catch (Exception exc) {
							  Devel.DebugWriteLine("Error on App Button click: " + exc.Message);
						  }
					  }
				  }
				}
			}
		}

		/// <summary>
		/// Follows the same pattern as restore, but sets the window to Minimized.
		/// </summary>
		private void minimizeMenuItem_Click(object sender, EventArgs e) {
			lock (syncRoot) {
				{ if (!simOS.IsPaused && appMenu.Tag != null) {
					  var button = appMenu.Tag as SkinButton;
					  if (button != null) {
						  try {
							  IAppWindow window = findWindow(button);
							  window.MakeActiveAndVisible();
							  window.WindowState = FormWindowState.Minimized;
						  } catch (Exception exc) {
							  Devel.DebugWriteLine("Error on App Button click: " + exc.Message);
						  }
					  }
				  }
				}
			}
		}

		/// <summary>
		/// Only asks the window to close; this handler does not remove the button or the lookup
		/// entries.
		/// </summary>
		private void closeMenuItem_Click(object sender, EventArgs e) {
			lock (syncRoot) {
				if (!simOS.IsPaused) {
					if (appMenu.Tag != null) {
						var button = appMenu.Tag as SkinButton;
						if (button != null) {
							try {
								IAppWindow window = findWindow(button);
								window.Close();
							} catch (Exception exc) {
								Devel.DebugWriteLine("Error on App Button click: " + exc.Message);
							}
						}
					}
				}
			}
		}
	}
}
