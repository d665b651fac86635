using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// Utility for working with Windows forms
	/// </summary>
	public static class FormUtils
	{
		// Window handles used for z-order placement
		private const int HWND_TOP = 0;
		private const int HWND_TOPMOST = -1;

		// Constants for bringing a window to the front without activating it
		// These constants are taken from winuser.h in the Platform SDK
		private const int SWP_NOSIZE = 0x0001;
		private const int SWP_NOMOVE = 0x0002;
		private const int SWP_NOACTIVATE = 0x0010;
		private const int SWP_SHOWWINDOW = 0x0040;

		// This is the PInvoke declaration for the SetWindowPos function
		[DllImport("user32.dll")]
		private static extern bool SetWindowPos(
			IntPtr hWnd,
			IntPtr hWndInsertAfter,
			int X,
			int Y,
			int cx,
			int cy,
			int uFlags
			);

		/// <summary>
		/// Show a dialog modally (with a callback for when it finishes)
		/// </summary>
		/// <param name="dialog">New dialog to open</param>
		/// <param name="parent">Parent form (can be null)</param>
		/// <param name="callback">A method to call when closing the new dialog</param>
		public static void ShowModalDialog(Form dialog, Form parent, Action<Form> callback)
		{
			ShowModalDialog(dialog, parent, callback, true);
		}

		/// <summary>
		/// Show a dialog modally (with a callback for when it finishes)
		/// </summary>
		/// <param name="dialog">New dialog to open</param>
		/// <param name="parent">Parent form (can be null)</param>
		/// <param name="callback">A method to call when closing the new dialog</param>
		/// <param name="autoDispose">Set to true (the default) if the dialog object should be automatically disposed when it closes</param>
		public static void ShowModalDialog(Form dialog, Form parent, Action<Form> callback, bool autoDispose)
		{
			TrackedFormData trackData = trackForm(dialog, parent, callback, autoDispose);
			if (parent==null)
			{
				showDialogWithoutParent(trackData);
				return;
			}
			showDialogWithParent(trackData);
		}

		/// <summary>
		/// Show a dialog (w/o parent)
		/// </summary>
		/// <param name="trackData"></param>
		private static void showDialogWithoutParent(TrackedFormData trackData)
		{
			Form dialog = trackData.Dialog;
			if (dialog.StartPosition == FormStartPosition.CenterParent)
			{
				dialog.StartPosition = FormStartPosition.CenterScreen;
			}
			dialog.ShowDialog();
			untrackForm(trackData.TrackId);
			if (trackData.Callback!=null)
			{
				trackData.Callback(dialog);
			}
		}

		/// <summary>
		/// When true (default) the dialog is brought to the front if and when necessary, and 
		/// opening parent windows are disabled
		/// </summary>
		public static bool EnforcementEnabled
		{
			get
			{
				return enforcementEnabled;
			}
			set
			{
				if (enforcementEnabled!=value)
				{
					enforcementEnabled = value;
				}
				GuiAction.DoWithoutBlocking(refreshEnforcementEnabled);
			}
		}

		/// <summary>
		/// Move all parent-less dialogs that are within avoidArea
		/// </summary>
		/// <param name="avoidedArea">Area that should be avoided</param>
		public static void MoveAllDialogsToAvoidArea(Rectangle avoidedArea)
		{
			GuiAction.DoWithoutBlocking(()=>
			{
				moveAllDialogsToAvoidArea(avoidedArea);
			});
		}

		/// <summary>
		/// Move all parent-less dialogs that are within avoidArea
		/// </summary>
		/// <param name="avoidedArea">Area that should be avoided</param>
		private static void moveAllDialogsToAvoidArea(Rectangle avoidedArea)
		{
			// Lock accessing the tracked forms data
			lock(sync)
			{
				foreach(TrackedFormData data in trackData.Values)
				{
					Form form = data.Dialog;
					if (form.Left < avoidedArea.Right && form.Top < avoidedArea.Bottom)
					{
						form.Top = avoidedArea.Bottom;
					}
				}
			}
		}

		/// <summary>
		/// Refresh the enforcement of currently open dialogs
		/// </summary>
		private static void refreshEnforcementEnabled()
		{
			// Lock accessing the tracked forms data
			lock(sync)
			{
				foreach(TrackedFormData data in trackData.Values)
				{
					data.SetEnformentEnabled(enforcementEnabled);
				}
			}
		}

		/// <summary>
		/// Show a dialog (w/ parent)
		/// </summary>
		/// <param name="trackData">Data about the form being shown</param>
		private static void showDialogWithParent(TrackedFormData trackData)
		{
			// Get some easy-access variables
			Form dialog = trackData.Dialog;
			Form parent = trackData.Parent;

			// Set the dialog owner to the parent
			// NOTE: This is not exactly a good solution as it can interfere with the ability to bring the parent to the front later,
			//       and really we'd like a finer grained "ownership" but this is simpler
			dialog.Owner = parent;

			// Create delegates that need to refer back to delegate itself
			EventHandler bring_to_front_delegate = createEventHandler(()=>bringToFront(parent, dialog));
			FormClosingEventHandler form_closing_delegate = (sender, e)=>handleFormClosing(trackData, e);

			// Position dialog to be centered on the parent form's screen
			{
				// Grab the screen that the parent form is on (uses the working area, which means it avoids the task bar, sticky menus, etc.)
				Rectangle wa = Screen.FromControl(parent).WorkingArea;

				// Get the horizontal and vertical midpoint
				int x = (wa.Width - dialog.Width)/2 + wa.Left;
				int y = (wa.Height - dialog.Height)/2 + wa.Top;

				// Set the dialog's position and bounds
				dialog.StartPosition = FormStartPosition.Manual;
				dialog.Bounds = new Rectangle(x, y, dialog.Width, dialog.Height);
			}

			// Show the dialog
			// (this will return right away, which is why we start a new thread to monitor the dialog's results, and call back when it's done)
			dialog.FormClosing += form_closing_delegate;
			parent.Activated += bring_to_front_delegate;
			dialog.DialogResult = DialogResult.None;
			dialog.Show();
			trackData.SetEnformentEnabled(enforcementEnabled);

			// Bring to front now that dialog is showing
			bringToFront(parent, dialog);

			// Add a waiter task
			AsyncAction.Do(()=>waitUntilDone(trackData, bring_to_front_delegate, form_closing_delegate));
		}

		/// <summary>
		/// Bring the UI forward when the parent window is activated
		/// </summary>
		/// <param name="parent">Parent (main) form</param>
		/// <param name="dialog">New dialog</param>
		private static void bringToFront(Form parent, Form dialog)
		{
			if (enforcementEnabled)
			{
				// Bring the dialog forward, then the parent just behind the dialog
				bringWindowToFrontWithoutStealingFocus(dialog);
				bringForwardsToBeJustBehind(parent, dialog);
			}
		}

		/// <summary>
		/// When the dialog closes, place the parent window just behind it and re-enable the parent
		/// </summary>
		/// <param name="data">Track data</param>
		/// <param name="e">Form closing event args</param>
		private static void handleFormClosing(TrackedFormData data, FormClosingEventArgs e)
		{
			if (!e.Cancel)
			{
				Form dialog = data.Dialog;
				Form parent = data.Parent;

				// Make sure to bring the parent window back in front
				bringForwardsToBeJustBehind(parent, dialog);
				parent.Enabled = true;
			}
		}

		/// <summary>
		/// Wait until the given dialog is no longer visible or has a result, then call the backing method, then do clean-up stuff
		/// </summary>
		/// <param name="trackData">Track data</param>
		/// <param name="bringToFrontDelegate">Delegate for bringing a form to the top</param>
		/// <param name="formClosingDelegate">Delegate for what to do when the form is closing</param>
		private static void waitUntilDone(TrackedFormData trackData, EventHandler bringToFrontDelegate, FormClosingEventHandler formClosingDelegate)
		{
			Form dialog = trackData.Dialog;
			Form parent = trackData.Parent;
			
			// Wait until dialog result is not none or dialog is invisible or parent is disposed or invisible
			while(dialog.DialogResult==DialogResult.None && isParentUsable(parent) && dialog.Visible)
			{
				System.Threading.Thread.Sleep(100);
			}

			// No longer track this dialog
			untrackForm(trackData.TrackId);

			// Handle closing
			GuiAction.DoWithoutBlocking(()=>
			{
				handleModalDialogFinished(parent, bringToFrontDelegate, trackData, dialog, formClosingDelegate);
			});
		}

		/// <summary>
		/// Handle cleaning up a modally displayed dialog
		/// </summary>
		/// <param name="parent">Parent form</param>
		/// <param name="bringToFrontDelegate"></param>
		/// <param name="trackData"></param>
		/// <param name="dialog"></param>
		/// <param name="formClosingDelegate"></param>
		private static void handleModalDialogFinished(Form parent, EventHandler bringToFrontDelegate, TrackedFormData trackData, Form dialog, FormClosingEventHandler formClosingDelegate)
		{
			// Make sure parent is not left disabled
			parent.Enabled = true;

			// No longer need to control the parent window
			parent.Activated -= bringToFrontDelegate;
			dialog.FormClosing -= formClosingDelegate;

			// Let everything get done before doing the callback and closing the dialog
			// (this is important because the results need to get bound to the object first)
			GuiAction.DoWithoutBlocking(()=>
			{
				// Callback with the dialog results (if something else caused the parent to close, do not do the callback)
				if (isParentUsable(parent) && trackData.Callback!=null)
				{
					try
					{
						trackData.Callback(dialog);
					}
					catch (Exception)
					{
					}
				}

				// Close the dialog if it should be disposed, otherwise just hide it
				if (trackData.AutoDispose)
				{
					dialog.Close();
				}
				else
				{
					dialog.Hide();
				}

				// Since closing them sometimes can activate the main window, bring these forward one last time
				bringWindowToFrontWithoutStealingFocus(parent);
			});
		}

		/// <summary>
		/// Bring a form that is visible back to the front of all other windows without activating it
		/// </summary>
		/// <param name="form">Form to bring to the front</param>
		private static void bringWindowToFrontWithoutStealingFocus(Form form)
		{
			if (usableControl(form))
			{
				// Bring the window to the front without activating it
				SetWindowPos(
					form.Handle,
					(IntPtr)HWND_TOP,
					0, 0, 0, 0,
					SWP_NOSIZE|SWP_NOMOVE|SWP_NOACTIVATE|SWP_SHOWWINDOW
					);

				// HACK: For some reason it won't z-order the windows unless it lets go of the top most topic,
				//       and resets to false, but also forces the window back close to the top
				form.TopMost = false;
			}
		}

		/// <summary>
		/// Place a control in the z-order just behind another control without activating it
		/// </summary>
		/// <param name="controlToMove">Control to move</param>
		/// <param name="placeBehindThis">Control to place it behind</param>
		public static void bringForwardsToBeJustBehind(Control controlToMove, Control placeBehindThis)
		{
			if (usableControl(controlToMove) && usableControl(placeBehindThis))
			{
				// Bring the window to the front without activating it
				SetWindowPos(
					controlToMove.Handle,
					placeBehindThis.Handle,
					0, 0, 0, 0,
					SWP_NOSIZE|SWP_NOMOVE|SWP_NOACTIVATE|SWP_SHOWWINDOW
					);
			}
		}

		/// <summary>
		/// Check if control is usable
		/// </summary>
		/// <param name="control">Control to check</param>
		/// <returns>True if control is usable</returns>
		private static bool usableControl(Control control)
		{
			return control != null && !control.IsDisposed && control.Visible;
		}

		/// <summary>
		/// Check if parent is usable
		/// (Note this does not check 'Enabled' because the parent is disabled while a dialog is shown)
		/// </summary>
		/// <param name="parent">Parent form</param>
		/// <returns>True if parent is usable</returns>
		private static bool isParentUsable(Form parent)
		{
			return !parent.IsDisposed && parent.Visible;
		}

		/// <summary>
		/// Create a delegate method that runs an action on the gui thread
		/// </summary>
		/// <param name="method">Method for delegate to call</param>
		/// <returns>EventHandler</returns>
		private static EventHandler createEventHandler(Action method)
		{
			return (a, b)=>GuiAction.Do(method);
		}

		/// <summary>
		/// Add the form to the tracking list (this is done so that if the application ends without closing and open dialog,
		/// it can be done manually.
		/// </summary>
		/// <param name="form">Form</param>
		/// <param name="parent">Parent form</param>
		/// <param name="callback">Callback method</param>
		/// <param name="autoDispose">Flag that forms should be auto-disposed upon closing</param>
		/// <returns>Tracked form data</returns>
		private static TrackedFormData trackForm(Form form, Form parent, Action<Form> callback, bool autoDispose)
		{
			// Lock accessing the tracked forms data
			lock(sync)
			{
				TrackedFormData data = new TrackedFormData(Guid.NewGuid().ToString(), form, parent, callback, autoDispose);
				trackData[data.TrackId] = data;
				return data;
			}
		}

		/// <summary>
		/// Untrack a form
		/// </summary>
		/// <param name="trackId">ID of form tracking data to remove</param>
		private static void untrackForm(string trackId)
		{
			// Lock accessing the tracked forms data
			lock(sync)
			{
				trackData.Remove(trackId);
			}
		}

		/// <summary>
		/// Close all open dialogs as if they were cancelled and set their dialog results
		/// </summary>
		public static void CloseAllDialogs()
		{
			new Action(closeAllDialogs).BeginInvoke(null, null);
		}

		/// <summary>
		/// Close all open dialogs as if they were cancelled and set their dialog results
		/// </summary>
		private static void closeAllDialogs()
		{
			Dictionary<string,TrackedFormData> local_trackData;

			// Lock accessing the tracked forms data
			lock(sync)
			{
				// Grab local copy of track data
				local_trackData = new Dictionary<string, TrackedFormData>(trackData);

				// Nuke all the track data
				trackData.Clear();
			}

			// Tell all the forms to close
			foreach(TrackedFormData data in local_trackData.Values)
			{
				// Make sure current iterator is available to the closure
				Form current_form = data.Dialog;

				// Create a delegate for setting dialog results that is cancel
				Action delegateObject = ()=>
				{
					try
					{
						current_form.DialogResult = DialogResult.Cancel;
					}
					catch (Exception)
					{
					}
				};

				// Close the form if it's usable
				if (!current_form.IsDisposed && current_form.Visible)
				{
					current_form.BeginInvoke(delegateObject);
				}
			}

			// Clear the local list
			local_trackData.Clear();
		}

		/// <summary>
		/// Tracked data
		/// </summary>
		private static Dictionary<string,TrackedFormData> trackData = new Dictionary<string,TrackedFormData>();

		/// <summary>
		/// Object for locking
		/// </summary>
		private static object sync = new object();

		/// <summary>
		/// Flag that dialog enforcement should be enabled
		/// </summary>
		private static bool enforcementEnabled = true;

		/// <summary>
		/// Utility class for holding onto form tracking data
		/// </summary>
		private class TrackedFormData
		{
			public readonly string TrackId;
			public readonly Form Dialog;
			public readonly Form Parent;
			public readonly Action<Form> Callback;
			public readonly bool AutoDispose;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="trackId">Track ID of dialog</param>
			/// <param name="dialog">Dialog</param>
			/// <param name="parent">Parent form</param>
			/// <param name="callback">Callback method</param>
			/// <param name="autoDispose">Flag that close of dialog will dispose it</param>
			public TrackedFormData(string trackId, Form dialog, Form parent, Action<Form> callback, bool autoDispose)
			{
				TrackId = trackId;
				Dialog = dialog;
				Parent = parent;
				Callback = callback;
				AutoDispose = autoDispose;
			}

			/// <summary>
			/// Set the enforcement of this dialog through disabling or enabling the parent form
			/// </summary>
			/// <param name="enformentEnabled">Flag that dialog enforcement is enabled</param>
			public void SetEnformentEnabled(bool enformentEnabled)
			{
				if (isFormUsable(Parent))
				{
					Parent.Enabled = !enformentEnabled;
				}

				if (isFormUsable(Parent) && isFormUsable(Dialog))
				{
					FormUtils.bringToFront(Parent, Dialog);
				}
			}

			/// <summary>
			/// Check if form is usable
			/// </summary>
			/// <param name="form">Form to check</param>
			/// <returns>True if form is usable</returns>
			private static bool isFormUsable(Form form)
			{
				return form!=null && !form.IsDisposed;
			}
		}
	}
}
