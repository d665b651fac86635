/*
 * Shared painting and layout helpers for the custom controls. The public color fields feed the
 * border, recess and button-face painters. Each painter switches the caller's Graphics to
 * PixelOffsetMode.None and fills with a LinearGradientBrush whose angle gives vertical or
 * horizontal shading. Other helpers turn ContentAlignment into StringFormat alignments, center a
 * control in its parent, and map track bar positions to and from fractions. The rest flatten a
 * control tree and refresh a SmoothListBox from new objects while keeping the selection by Guid.
 */
using System; 
using System.Collections.Generic;
using System.Linq; 
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Controls {
	public static class ControlUtils {
		/// <summary>
		/// These color fields are public and writable, and the painters read them at call time, so
		/// reassigning one changes all later drawing.
		/// </summary>
		public static Color CONTROL_BORDER_OUTER = Color.FromArgb(171, 193, 222);
		public static Color CONTROL_BORDER_INNER = Color.White;
	
		public static Color RECESS_GRADIENT_HILITE = Color.White;
		public static Color RECESS_GRADIENT_SHADOW = Color.FromArgb(226, 226, 216);
	
		public static Color BUTTON_BORDER_OUTER = Color.FromArgb(158, 158, 172);
		public static Color BUTTON_BORDER_INNER = Color.White;
	
		public static Color BUTTON_GRADIENT_HILITE = Color.White;
		public static Color BUTTON_GRADIENT_SHADOW = Color.FromArgb(205, 206, 225);

		private static ButtonSkin defaultButtonSkin = null;
		/// <summary>
		/// Built on first read and then cached, so every caller gets the same ButtonSkin and a
		/// change to its images or borders affects every user of the default skin; each border is 2
		/// pixels.
		/// </summary>
		public static ButtonSkin DefaultButtonSkin {
			
			get { 
				if (defaultButtonSkin == null) {
					defaultButtonSkin = new ButtonSkin();
					defaultButtonSkin.UpImage = ControlsResources.DefaultButtonUp;
					defaultButtonSkin.LeftBorder = 2;
					defaultButtonSkin.TopBorder = 2;
					defaultButtonSkin.RightBorder = 2;
					defaultButtonSkin.BottomBorder = 2;
					defaultButtonSkin.DownImage = ControlsResources.DefaultButtonDown;
					defaultButtonSkin.FocusImage = ControlsResources.DefaultButtonFocus;
					defaultButtonSkin.DisabledImage = ControlsResources.DefaultButtonDisabled;
					defaultButtonSkin.OverImage = ControlsResources.DefaultButtonOver;
				}
				return defaultButtonSkin; 
			}

		}

		/// <summary>
		/// True while the control is being created by the Windows Forms designer, which
		/// LicenseManager reports as design-time usage.
		/// </summary>
		public static bool IsHostedInFormsDesigner {
			get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
		}
		
		public static void DrawControlBorder(Graphics g, RectangleF r) {
			ControlUtils.drawRoundedBorder(g, r, ControlUtils.CONTROL_BORDER_INNER, ControlUtils.CONTROL_BORDER_OUTER);
		}

		public static void DrawButtonBorder(Graphics g, RectangleF r) {
			ControlUtils.drawRoundedBorder(g, r, ControlUtils.BUTTON_BORDER_INNER, ControlUtils.BUTTON_BORDER_OUTER);
		}
		
		/// <summary>
		/// Draws two nested one-pixel rings, the outer one on the edges of r and the inner one
		/// inset by one pixel. The outer lines stop one pixel short of each end, which leaves the
		/// four corner pixels unpainted. The caller's Graphics keeps PixelOffsetMode.None after the
		/// call.
		/// </summary>
		private static void drawRoundedBorder(Graphics g, RectangleF r, Color inner_color, Color outer_color) {

			g.PixelOffsetMode = PixelOffsetMode.None;
			
			// Naturally rounded corners
			Pen outer = new Pen(outer_color);
			Pen inner = new Pen(inner_color);
			
			// OUTER
			// - top
			g.DrawLine(outer, r.Left + 1, r.Top, r.Right - 1, r.Top);
			// - bottom
			g.DrawLine(outer, r.Left + 1, r.Bottom, r.Right - 1, r.Bottom);
			// - left
			g.DrawLine(outer, r.Left, r.Top + 1, r.Left, r.Bottom - 1);
			// - right
			g.DrawLine(outer, r.Right, r.Top + 1, r.Right, r.Bottom - 1);
			
			// INNER
			// - top
			g.DrawLine(inner, r.Left + 1, r.Top + 1, r.Right - 1, r.Top + 1);
			// - bottom
			g.DrawLine(inner, r.Left + 1, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
			// - left
			g.DrawLine(inner, r.Left + 1, r.Top + 1, r.Left + 1, r.Bottom - 1);
			// - right
			g.DrawLine(inner, r.Right - 1, r.Top + 1, r.Right - 1, r.Bottom - 1);
			
		}
		
		/// <summary>
		/// Angle 90 runs the gradient top to bottom, with shadow at the top edge and highlight at
		/// the bottom. Angle 0 runs it left to right for vertical controls. A zero width or height
		/// returns before any brush is made.
		/// </summary>
		public static void DrawControlRecess(Graphics g, RectangleF r, bool isControlHorizontal) {
			
			if(r.Height == 0 || r.Width == 0)
				return;
			
			g.PixelOffsetMode = PixelOffsetMode.None;
			
			LinearGradientBrush brush;
			
			if(isControlHorizontal) {
				brush = new LinearGradientBrush(r, ControlUtils.RECESS_GRADIENT_SHADOW, RECESS_GRADIENT_HILITE, 90);
				g.FillRectangle(brush, r);
			}
			else {
				brush = new LinearGradientBrush(r, ControlUtils.RECESS_GRADIENT_SHADOW, RECESS_GRADIENT_HILITE, 0f);
				g.FillRectangle(brush, r);
			}

		}

		/// <summary>
		/// Same layout as the other overload, but the dark end is ControlPaint.Dark of baseColor
		/// and the light end is baseColor itself.
		/// </summary>
		public static void DrawControlRecess(Graphics g, RectangleF r, Color baseColor, bool isControlHorizontal) {
			
			if(r.Height == 0 || r.Width == 0)
				return;
			
			g.PixelOffsetMode = PixelOffsetMode.None;
			
			LinearGradientBrush brush;

			if(isControlHorizontal) {
				brush = new LinearGradientBrush(r, ControlPaint.Dark(baseColor), baseColor, 90);
				g.FillRectangle(brush, r);
			}
			else {
				brush = new LinearGradientBrush(r, ControlPaint.Dark(baseColor), baseColor, 0f);
				g.FillRectangle(brush, r);
			}

		}		
		
		public static void DrawGradient(Graphics g, RectangleF r, Color color1, Color color2, bool isControlHorizontal) {

			if (r.Height == 0 || r.Width == 0)
				return;

			g.PixelOffsetMode = PixelOffsetMode.None;
			
			LinearGradientBrush brush;
			
			if(isControlHorizontal) {
				brush = new LinearGradientBrush(r, color1, color2, 90);
				g.FillRectangle(brush, r);
			}
			else {
				brush = new LinearGradientBrush(r, color1, color2, 0f);
				g.FillRectangle(brush, r);
			}
			
		}
		
		public static void DrawButtonFace(Graphics g, RectangleF r, bool isControlHorizontal, bool isButtonDown) { 
			
			if(r.Height == 0 || r.Width == 0)
				return;
			
			g.PixelOffsetMode = PixelOffsetMode.None;
		
			if(r.Width == 0 || r.Height == 0)
				return;
		
			
			float angle;
			LinearGradientBrush brush;
			
			
			if(isControlHorizontal) {
			
				// A pressed button reverses the direction: 270 moves the highlight from the top to
				// the bottom, and 180 moves it from the left to the right, so the face looks
				// sunken.
				angle = isButtonDown ? 270 : 90;
				brush = new LinearGradientBrush(r, BUTTON_GRADIENT_HILITE, BUTTON_GRADIENT_SHADOW, angle);
				g.FillRectangle(brush, r);
			}
			else {
			
			
				angle = isButtonDown ? 180 : 0;
				brush = new LinearGradientBrush(r, BUTTON_GRADIENT_HILITE, BUTTON_GRADIENT_SHADOW, angle);
				g.FillRectangle(brush, r);
			}
			
		}
		
		/// <summary>
		/// Only the column matters: Left gives Near, Center gives Center and Right gives Far, so
		/// BottomRight gives Far. Any value outside the nine named ones falls back to Near.
		/// </summary>
		public static StringAlignment ContentAlignmentToHorizontalAlignment(ContentAlignment align) {
			switch(align) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.BottomLeft:
					return StringAlignment.Near;
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					return StringAlignment.Center;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return StringAlignment.Far;
				default:
					return StringAlignment.Near;
			}
		}
		
		/// <summary>
		/// Uses the row instead: Top gives Near, Middle gives Center and Bottom gives Far.
		/// </summary>
		public static StringAlignment ContentAlignmentToVerticalAlignment(ContentAlignment align) {
			switch(align) {
				case ContentAlignment.TopLeft:
				case ContentAlignment.TopCenter:
				case ContentAlignment.TopRight:
					return StringAlignment.Near;
				case ContentAlignment.MiddleLeft:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.MiddleRight:
					return StringAlignment.Center;
				case ContentAlignment.BottomLeft:
				case ContentAlignment.BottomCenter:
				case ContentAlignment.BottomRight:
					return StringAlignment.Far;
				default:
					return StringAlignment.Near;
			}
		}
		
		/// <summary>
		/// Uses the parent's Size, not its client size. A parent 301 wide and a control 100 wide
		/// give Left = 201 / 2 = 100 by integer division. An axis whose flag is false keeps its
		/// position.
		/// </summary>
		public static void CenterControlWithinParent(Control control, bool horizontally, bool vertically) {
			if(control.Parent != null && (horizontally || vertically)) {
				Size size = control.Parent.Size;
				control.Location = new Point(horizontally ? (size.Width - control.Width) / 2 : control.Left,
					vertically ? (size.Height - control.Height) / 2 : control.Top);
			}
		}

		/// <summary>
		/// Every list item is cast to T, so the list must hold only T values for the Guid lookups
		/// to work.
		/// </summary>
		public static void RefreshSmoothListBox<T>(SmoothListBox list, List<T> guidItems) where T : IHasGuid {
			try {
				list.BeginUpdate();
				List<Guid> selectedGuids = new List<Guid>();
				List<object> selectedItems = list.SelectedItems;
				if(selectedItems != null && selectedItems.Count > 0) {
					// We need to rely on the Guid value since we're going to replace all the list's items
					// very soon, meaning all references will no longer be valid.
					selectedGuids = selectedItems.ConvertAll<Guid>(item => ((T)item).Guid);					
				}

				list.Items.SyncList<object, T>(guidItems);

				if(selectedGuids.Count > 0) {
					// We've synchronized the list with the new list of same objects.  These are not the same object references so we need to retain
					// current selection based on Guid values.
					List<int> newlySelectedIndices = new List<int>();
					for(int i = 0; i < list.Items.Count; i++) {
						T item = (T)list.Items[i];
						if(selectedGuids.Contains(item.Guid))
							newlySelectedIndices.Add(i);
					}
					// Indices are collected in list order, and saved Guids that no longer match
					// any item simply drop out of the selection.
					list.SelectedItemIndices = newlySelectedIndices;
				}
			}
			catch(Exception exc) {
				Devel.DebuggerBreak();
				throw exc;
			}
			finally {
				// Runs even when the sync or the selection restore throws, so BeginUpdate is
				// always paired with EndUpdate.
				list.EndUpdate();
			}
		}
		public static double GetTrackBarValueInPercentage(TrackBar trackBar) {
			// Gives the thumb position as a fraction of the range: Minimum 0, Maximum 200 and
			// Value 50 give 0.25.
			return ((double)trackBar.Value - trackBar.Minimum) / ((double)trackBar.Maximum - trackBar.Minimum);
		}

		public static void SetTrackBarValueInPercentage(TrackBar trackBar, double percentage) {			
			percentage = MathUtils.ClipToRange(percentage, 0.0, 1.0);
			float offs = trackBar.Maximum - trackBar.Minimum;
			double value = trackBar.Minimum + (percentage * offs);			
			// Rounds down: Minimum 10, Maximum 20 and 0.55 give 10 + 5.5 = 15.5, which is stored
			// as 15.
			trackBar.Value = (int)Math.Floor(value);
		}

		/// <summary>
		/// Depth-first, with each parent before its children. A form holding a panel that holds a
		/// button yields [panel, button] when includeTopLevelControl is false. Returns null, not an
		/// empty list, when the control is null, or when it has no children and is excluded.
		/// </summary>
		public static IEnumerable<Control> FlattenControlHierarchy(Control topLevelControl, bool includeTopLevelControl) { 
			if (topLevelControl == null || (topLevelControl.Controls.Count == 0 && !includeTopLevelControl))
				return null;

			List<Control> list = new List<Control>();

			if (includeTopLevelControl)
				list.Add(topLevelControl);

			foreach (Control subControl in topLevelControl.Controls) {
				var innerList = FlattenControlHierarchy(subControl, true);
				if (innerList != null && innerList.Any()) { 
					list.AddRange(innerList.ToArray());
				}
			}

			return list;

		}
		
	}

}
