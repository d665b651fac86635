/*
 * Panel that paints its background as a vertical gradient. It uses either two colors from top to
 * bottom, or three colors split at a chosen percentage of the height. Each property setter calls
 * Invalidate, and ResizeRedraw repaints the panel when it is resized, so OnPaintBackground works
 * from current values and size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace R3.Avalanche.Controls {

	[DesignerCategory("Code")]
	[ToolboxItem(true)]
	public class GradientPanel : Panel {

		public GradientPanel() : base() {
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
			this.SetStyle(ControlStyles.ResizeRedraw,true);
		}

		Color gradientColorTop = Color.FromArgb(225, 225, 255);
		Color gradientColorMiddle = Color.FromArgb(210, 210, 255);
		Color gradientColorBottom = Color.FromArgb(245, 245, 255);
		bool gradientIgnoreMiddleColor;
		float gradientMidPointPercentFromTop = 50;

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
				// Clamped to 0 through 100, so 150 is stored as 100 and -5 as 0.
				gradientMidPointPercentFromTop = Math.Min(Math.Max(value, 0), 100);
				Invalidate();
			}
		}
		
		
		protected override void OnPaintBackground(PaintEventArgs e) {

			if (gradientIgnoreMiddleColor) {

				Rectangle area = new Rectangle(0, 0, this.Bounds.Width, this.Bounds.Height);

				Brush gradBrush = getGradientBrushForRectangle(area,
					gradientColorTop, gradientColorBottom);

				e.Graphics.FillRectangle(gradBrush, area);

			} else {

				// Height 200 at 50 percent gives splitHeight 100. The bottom band then starts at
				// 99 with height 101, overlapping the top band by one pixel.
				float splitHeight = this.Bounds.Height * (gradientMidPointPercentFromTop / 100);

				RectangleF rTop = new RectangleF(0, 0, this.Bounds.Width, splitHeight);
				RectangleF rBottom = new RectangleF(0, splitHeight - 1, this.Bounds.Width, this.Bounds.Height - splitHeight + 1);

				Brush topBrush = getGradientBrushForRectangle(rTop, gradientColorTop, gradientColorMiddle);
				Brush bottomBrush = getGradientBrushForRectangle(rBottom, gradientColorMiddle, gradientColorBottom);

				e.Graphics.FillRectangle(topBrush, rTop);
				e.Graphics.FillRectangle(bottomBrush, rBottom);

			}

		}

		/// <summary>
		/// An empty rectangle, such as the top band when the midpoint is 0 percent, gets
		/// Brushes.Transparent, so that band paints nothing.
		/// </summary>
		private static Brush getGradientBrushForRectangle(RectangleF r, Color topColor, Color bottomColor) {

			// We've crashed multiple times from a brush with an empty
			// rectangle. In an effort to understand why protect against
			// it occurring again.  If Top or Bottom do not fill the
			// client area, adjust this.
			if (!r.IsEmpty) {
				// Grows the brush rectangle one unit above and one below the area being filled.
				r.Inflate(0, 1);
				return new LinearGradientBrush(r, topColor, bottomColor, 90);
			}
			else
				return Brushes.Transparent;
		}

	}

}
