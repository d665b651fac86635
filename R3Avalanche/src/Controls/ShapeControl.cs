/*
 * Draws one line, rectangle or ellipse inside its own client area, picked by Style, in ForeColor
 * with a pen Thickness pixels wide. When Bevelled is set, it adds a second stroke in BevelColor,
 * offset by one pixel. Each property setter stores its value and invalidates the control, so all
 * drawing happens in OnPaint. OnPaint rebuilds the geometry from ClientSize and Thickness on every
 * paint.
 */
namespace R3.Avalanche.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    [DesignerCategory("code")]
    [Serializable]
    public class ShapeControl : System.Windows.Forms.Control {
        /// <summary>
        /// Pen width in pixels. The initial 1 matches the DefaultValue attribute on Thickness, so
        /// the designer treats 1 as unchanged and does not serialize it.
        /// </summary>
        private int thickness = 1;
        private System.Drawing.Color bevelColor = System.Drawing.Color.White;
        private ShapeStyle style;
        private bool bevelled;

        /// <summary>
        /// The value picks the switch case in OnPaint. A value with no case there draws no shape.
        /// </summary>
        public ShapeStyle Style {
            get { return this.style; }
            set {
                this.style = value;
                this.Invalidate();
            }
        }

        [System.ComponentModel.DefaultValue(1)]
        public int Thickness {
            get { return this.thickness; }
            set {
                this.thickness = value;
                this.Invalidate();
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool Bevelled {
            get { return this.bevelled; }
            set {
                this.bevelled = value;
                this.Invalidate();
            }
        }

        public System.Drawing.Color BevelColor {
            get { return this.bevelColor; }
            set {
                this.bevelColor = value;
                this.Invalidate();
            }
        }

        public ShapeControl() {
            // UserPaint hands all drawing to OnPaint. ResizeRedraw repaints on every resize,
            // because every coordinate depends on ClientSize. OptimizedDoubleBuffer together with
            // AllPaintingInWmPaint draws off-screen to avoid flicker. SupportsTransparentBackColor
            // allows a BackColor with alpha.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
                true);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe) {
            base.OnPaint(pe);
            System.Drawing.Pen pen = new System.Drawing.Pen(this.ForeColor, (float)this.thickness);
            System.Drawing.Pen bevelPen = new System.Drawing.Pen(this.BevelColor, (float)this.thickness);
            // GDI+ centres a pen on its line, so nearInset and farInset split the pen width either
            // side. Thickness 3 gives 1 and 1, and thickness 4 gives 2 and 1, so a line drawn at
            // nearInset starts at pixel 0.
            int nearInset = this.Thickness / 2;
            int farInset = (this.Thickness - 1) / 2;
            int width = this.ClientSize.Width;
            int height = this.ClientSize.Height;
            // When bevelled, the right line, bottom line, rectangle and ellipse are pulled in by
            // one pixel. This lets the bevel stroke, drawn one pixel further right or down, still
            // end on the last client pixel.
            int bevelShift = this.bevelled ? -1 : 0;

            switch (this.style) {
                case ShapeStyle.LeftLine:
                    // The bevel sits one pixel right of the main line. With thickness 1 and a
                    // bevel, the two lines fall at x 0 and x 1.
                    pe.Graphics.DrawLine(pen, nearInset, 0, nearInset, height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, nearInset + 1, 0, nearInset + 1, height);
                        return;
                    }
                    return;
                case ShapeStyle.VertLine:
                    // With width 10, the main line lands at x 4 and the bevel at x 5, so the pair
                    // straddles the centre.
                    pe.Graphics.DrawLine(pen, (width / 2 - 1), 0, (width / 2 - 1), height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, width / 2, 0, width / 2, height);
                        return;
                    }
                    return;
                case ShapeStyle.RightLine:
                    // With width 20 and thickness 1, farInset is 0, so the line sits at x 19. When
                    // bevelled it moves to x 18 and the bevel takes x 19.
                    pe.Graphics.DrawLine(pen, width - farInset - 1 + bevelShift, 0, width - farInset - 1 + bevelShift, height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, width - farInset - 1, 0, width - farInset - 1, height);
                        return;
                    }
                    return;
                case ShapeStyle.TopLine:
                    // Mirrors LeftLine on the y axis, with the bevel one pixel below.
                    pe.Graphics.DrawLine(pen, 0, nearInset, width, nearInset);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, 0, nearInset + 1, width, nearInset + 1);
                        return;
                    }
                    return;
                case ShapeStyle.HorizLine:
                    pe.Graphics.DrawLine(pen, 0, (height / 2 - 1), width, (height / 2 - 1));
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, 0, height / 2, width, height / 2);
                        return;
                    }
                    return;
                case ShapeStyle.BottomLine:
                    // Uses the same arithmetic as RightLine, on the y axis. Height 20 and
                    // thickness 1 give y 19, or y 18 plus a bevel at y 19.
                    pe.Graphics.DrawLine(pen, 0, height - farInset - 1 + bevelShift, width, height - farInset - 1 + bevelShift);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(bevelPen, 0, height - farInset - 1, width, height - farInset - 1);
                        return;
                    }
                    return;
                case ShapeStyle.Rectangle:
                    // Shrinking by nearInset plus farInset plus one keeps the whole pen inside the
                    // client area. Width 20 and thickness 3 give a 17-wide rectangle starting at 1,
                    // covering pixels 0 to 19.
                    pe.Graphics.DrawRectangle(pen, nearInset, nearInset, width - nearInset - farInset - 1 + bevelShift, height - nearInset - farInset - 1 + bevelShift);
                    // Example with thickness 1, width 20, bevelled: the main rectangle starts at 0
                    // with width 18 and covers pixels 0 to 18. The bevel copy starts at 1 and
                    // covers 1 to 19.
                    if (this.bevelled) {
                        pe.Graphics.DrawRectangle(bevelPen, nearInset + 1, nearInset + 1, width - nearInset - farInset - 1 + bevelShift, height - nearInset - farInset - 1 + bevelShift);
                        return;
                    }
                    return;
                case ShapeStyle.Circle:
                    // Uses the same bounding box as Rectangle, so the ellipse touches the same
                    // pen-adjusted client edges.
                    pe.Graphics.DrawEllipse(pen, nearInset, nearInset, width - nearInset - farInset - 1 + bevelShift, height - nearInset - farInset - 1 + bevelShift);
                    pe.Graphics.DrawEllipse(pen, nearInset + 1, nearInset, width - nearInset - farInset - 1 + bevelShift, height - nearInset - farInset - 1 + bevelShift);
                    if (this.bevelled) {
                        pe.Graphics.DrawEllipse(bevelPen, nearInset + 1, nearInset + 1, width - nearInset - farInset - 1 + bevelShift, height - nearInset - farInset - 1 + bevelShift);
                        return;
                    }
                    return;
                default:
                    return;
            }
        }
    }
}
