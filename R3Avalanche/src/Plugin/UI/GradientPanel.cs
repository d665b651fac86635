/*
 * Paints a panel background as a vertical gradient, either two colours from top to bottom or three
 * colours that meet at an adjustable midpoint. Every property setter stores its value and calls
 * Invalidate, so the next paint uses the new setting. OnPaintBackground picks the two- or
 * three-colour path and gets each brush from the static helper, which also handles rectangles that
 * have no area.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace R3.Avalanche.Plugin.UI {
	[ToolboxItem(true)]
	[DesignerCategory("Code")]
	public class GradientPanel : Panel {
		public GradientPanel() {
			// ResizeRedraw makes a resize repaint the whole control, because the gradient is
			// stretched over the full height and a partial repaint would leave stale bands.
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		#region Member variables

		Color gradientColorTop = Color.FromArgb(225, 225, 255);
		Color gradientColorMiddle = Color.FromArgb(210, 210, 255);
		Color gradientColorBottom = Color.FromArgb(245, 245, 255);
		bool gradientIgnoreMiddleColor;
		/// <summary>
		/// The split point as a percentage of the height measured from the top; the setter keeps it
		/// within 0 to 100.
		/// </summary>
		float gradientMidPointPercentFromTop = 50.0f;

		#endregion

		#region Properties

		public Color GradientcolorTop {
			get { return gradientColorTop; }
			set {
				gradientColorTop = value;
				Invalidate();
			}
		}

		public Color GradientcolorMiddle {
			get { return gradientColorMiddle; }
			set {
				gradientColorMiddle = value;
				Invalidate();
			}
		}

		public Color GradientcolorBottom {
			get { return gradientColorBottom; }
			set {
				gradientColorBottom = value;
				Invalidate();
			}
		}

		public bool GradientignoreMiddleColor {
			get { return gradientIgnoreMiddleColor; }
			set {
				gradientIgnoreMiddleColor = value;
				Invalidate();
			}
		}

		public float GradientmidPointPercentFromTop {
			get { return gradientMidPointPercentFromTop; }
			set {
				// Clamps the value, so 120 becomes 100 and -5 becomes 0.
				gradientMidPointPercentFromTop = Math.Min(Math.Max(value, 0.0f), 100.0f);
				Invalidate();
			}
		}

		#endregion

		#region Rendering

		protected override void OnPaintBackground(PaintEventArgs e) {
			// simple case - fill entire control with 2-colour vertical gradient
			if (gradientIgnoreMiddleColor) {
				Rectangle fullRectangle = new Rectangle(Point.Empty, Bounds.Size);
				Brush topBottomBrush = getGradientBrushForRectangle(fullRectangle, gradientColorTop, gradientColorBottom);
				e.Graphics.FillRectangle(topBottomBrush, fullRectangle);
			}
			// complex case - two different gradients that meet in the middle
			// (e.g. white through silver to gold, or some other 3-colour stack)
			else {
				// 1. split bounds vertically into two rectangles at midpoint
				float midHeight = Bounds.Height * (gradientMidPointPercentFromTop / 100.0f);
				// With a height of 200 and a midpoint of 50, midHeight is 100, so the top band
				// covers rows 0 to 100.
				RectangleF topRectangle = new RectangleF(0, 0, Bounds.Width, midHeight);
				// The bottom band starts one row above midHeight, at 99 with height 101 in that
				// example, so the two bands overlap and no gap shows at the seam.
				RectangleF bottomRectangle = new RectangleF(0, midHeight - 1, Bounds.Width, Bounds.Height - midHeight + 1);

				// 2. create gradient brush for each rectangle
				Brush topBrush = getGradientBrushForRectangle(topRectangle, gradientColorTop, gradientColorMiddle);
				Brush bottomBrush = getGradientBrushForRectangle(bottomRectangle, gradientColorMiddle, gradientColorBottom);

				// 3. fill the rectangles
				e.Graphics.FillRectangle(topBrush, topRectangle);
				// The bottom band is filled second, so it paints over the shared row.
				e.Graphics.FillRectangle(bottomBrush, bottomRectangle);
			}
		}

		/// <summary>
		/// Returns Brushes.Transparent for an empty rectangle, which happens when the midpoint is 0
		/// or 100 and one band has zero height, because LinearGradientBrush rejects a zero-size
		/// rectangle.
		/// </summary>
		static Brush getGradientBrushForRectangle(RectangleF r, Color topColor, Color bottomColor) {
			if (!r.IsEmpty) {
				// Grows the brush rectangle by one unit above and below, so the filled area lies
				// inside the gradient and its first and last rows don't pick up the brush's repeat
				// of the opposite colour.
				r.Inflate(0, 1);
				// An angle of 90 degrees runs the gradient from the top colour down to the bottom
				// colour.
				return new LinearGradientBrush(r, topColor, bottomColor, 90.0f);
			}
			return Brushes.Transparent;
		}

		#endregion
	}
}
