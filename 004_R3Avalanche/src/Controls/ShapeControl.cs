namespace R3.Avalanche.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Draws one Style shape in ForeColor at Thickness pixels, with an optional BevelColor line one
    /// pixel inside it. Every property setter repaints the control.
    /// </summary>
    [DesignerCategory("code")]
    [Serializable]
    public class ShapeControl : System.Windows.Forms.Control {
        private int thickness = 1;
        private System.Drawing.Color bevelColor = System.Drawing.Color.White;
        private ShapeStyle style;
        private bool bevelled;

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
            // ResizeRedraw repaints the whole shape on resize, because every coordinate below
            // depends on the client size.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer,
                true);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe) {
            base.OnPaint(pe);
            System.Drawing.Pen pen = new System.Drawing.Pen(this.ForeColor, (float)this.thickness);
            System.Drawing.Pen pen2 = new System.Drawing.Pen(this.BevelColor, (float)this.thickness);
            // GDI+ centres a pen on its line, so num and num2 split the pen width either side.
            // Thickness 3 gives 1 and 1, and thickness 4 gives 2 and 1, so a line drawn at num
            // starts at pixel 0.
            int num = this.Thickness / 2;
            int num2 = (this.Thickness - 1) / 2;
            int width = this.ClientSize.Width;
            int height = this.ClientSize.Height;
            // When bevelled, the far-edge shapes move one pixel inward so the bevel line can take
            // the outermost pixel.
            int num3 = this.bevelled ? -1 : 0;

            switch (this.style) {
                case ShapeStyle.LeftLine:
                    pe.Graphics.DrawLine(pen, num, 0, num, height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, num + 1, 0, num + 1, height);
                        return;
                    }
                    return;
                case ShapeStyle.VertLine:
                    // The main line sits just left of centre and the bevel just right of it; width
                    // 10 puts them at 4 and 5.
                    pe.Graphics.DrawLine(pen, (width / 2 - 1), 0, (width / 2 - 1), height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, width / 2, 0, width / 2, height);
                        return;
                    }
                    return;
                case ShapeStyle.RightLine:
                    // Width 20 and thickness 3 put the line at x 18, covering 17 to 19. When
                    // bevelled, it moves to 17 and the bevel takes 18.
                    pe.Graphics.DrawLine(pen, width - num2 - 1 + num3, 0, width - num2 - 1 + num3, height);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, width - num2 - 1, 0, width - num2 - 1, height);
                        return;
                    }
                    return;
                case ShapeStyle.TopLine:
                    pe.Graphics.DrawLine(pen, 0, num, width, num);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, 0, num + 1, width, num + 1);
                        return;
                    }
                    return;
                case ShapeStyle.HorizLine:
                    pe.Graphics.DrawLine(pen, 0, (height / 2 - 1), width, (height / 2 - 1));
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, 0, height / 2, width, height / 2);
                        return;
                    }
                    return;
                case ShapeStyle.BottomLine:
                    pe.Graphics.DrawLine(pen, 0, height - num2 - 1 + num3, width, height - num2 - 1 + num3);
                    if (this.bevelled) {
                        pe.Graphics.DrawLine(pen2, 0, height - num2 - 1, width, height - num2 - 1);
                        return;
                    }
                    return;
                case ShapeStyle.Rectangle:
                    // Shrinking by num plus num2 plus one keeps the whole pen inside the client
                    // area. Width 20 and thickness 3 give a 17-wide rectangle starting at 1,
                    // covering pixels 0 to 19.
                    pe.Graphics.DrawRectangle(pen, num, num, width - num - num2 - 1 + num3, height - num - num2 - 1 + num3);
                    if (this.bevelled) {
                        pe.Graphics.DrawRectangle(pen2, num + 1, num + 1, width - num - num2 - 1 + num3, height - num - num2 - 1 + num3);
                        return;
                    }
                    return;
                case ShapeStyle.Circle:
                    pe.Graphics.DrawEllipse(pen, num, num, width - num - num2 - 1 + num3, height - num - num2 - 1 + num3);
                    pe.Graphics.DrawEllipse(pen, num + 1, num, width - num - num2 - 1 + num3, height - num - num2 - 1 + num3);
                    if (this.bevelled) {
                        pe.Graphics.DrawEllipse(pen2, num + 1, num + 1, width - num - num2 - 1 + num3, height - num - num2 - 1 + num3);
                        return;
                    }
                    return;
                default:
                    return;
            }
        }
    }
}
