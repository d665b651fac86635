/*
 * Draws a bar filled from the left in proportion to Value, a fraction clamped to [0, 1], with a 1
 * px border and optional centred overlay text. Colour setters rebuild the pen and brushes that
 * OnPaint draws with. As an IProgressActionDisplay, SetProgress can be called from a worker thread
 * and is sent to the UI thread. Cancellation and messages are not supported.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Controls
{
    [DesignerCategory("code")]
    public class ProportionalProgressBar : Control, IProgressActionDisplay
    {
        /// <summary>
        /// Always within [0, 1], kept there by the Value setter.
        /// </summary>
        private float value;
        private Pen borderPen;
        private SolidBrush backgroundBrush;
        private SolidBrush progressBrush;
        private Color borderColor;
        private string overlayText;
        private Color overlayColor;
        
        public ProportionalProgressBar()
        {
            // Double-buffered user painting; ResizeRedraw repaints the bar whenever it is resized.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            base.BackColor = System.Drawing.Color.White;
            base.ForeColor = System.Drawing.Color.CornflowerBlue;
            borderColor = System.Drawing.Color.CornflowerBlue;
            borderPen = new Pen(Color.CornflowerBlue, 1);
            backgroundBrush = new SolidBrush(Color.White);
            progressBrush = new SolidBrush(Color.CornflowerBlue);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
            
            // Fill length in pixels: a 539 px bar at 0.25 fills 134.75 px.
            float progressLength = this.value*Width;
            pe.Graphics.FillRectangle(backgroundBrush, 0, 0, Width-1, Height-1);

            // At 0 the fill is skipped and only the background shows.
            if (progressLength > 0)
                pe.Graphics.FillRectangle(progressBrush, 0, 0, progressLength, Height-1);

            if (!string.IsNullOrEmpty(overlayText))
            {
                // Overlay text is centred in a 1 px inset and cut with an ellipsis when too long;
                // the rendering hint is put back afterwards so later drawing with this Graphics
                // isn't affected.
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                format.Trimming = StringTrimming.EllipsisCharacter;
                Brush brush = BrushCache.GetBrushForColor(overlayColor);

                pe.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                pe.Graphics.DrawString(overlayText, Font, brush, new RectangleF(1, 1, Width-3, Height-3), format);
                pe.Graphics.TextRenderingHint = TextRenderingHint.SystemDefault;
            }

            // The border is drawn last so it sits over the edges of both fills.
            pe.Graphics.DrawRectangle(borderPen, 0, 0, Width-1, Height-1);
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                // No Invalidate here, so the new border colour shows from the next repaint.
                borderPen = new Pen(borderColor, 1);
            }
        }
        
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                // The brush is rebuilt from the stored colour, so OnPaint fills with the new
                // background.
                backgroundBrush = new SolidBrush(BackColor);
            }
        }

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                // ForeColor is the fill colour, not the text colour; the overlay text uses
                // OverlayColor.
                progressBrush = new SolidBrush(ForeColor);
            }
        }

        public Color OverlayColor
        {
            get { return overlayColor; }
            set
            {
                overlayColor = value;
                Invalidate();
            }
        }

        public string OverlayText
        {
            get { return overlayText; }
            set
            {
                overlayText = value;
                Invalidate();
            }
        }

        public float Value
        {
            get { return this.value; }
            set 
            {
                // Out-of-range values are clamped: 1.3 becomes 1 and -0.2 becomes 0; every set
                // repaints, even an unchanged one.
                float clampedValue = value;
                if (clampedValue < 0)
                    clampedValue = 0;
                else if (clampedValue > 1)
                    clampedValue = 1;
                this.value = clampedValue;
                Invalidate();
            }
        }

        #region Implementation of IProgressActionDisplay

        /// <summary>
        /// Cancellation is not supported in the base ProportionalProgressBar, so will always return
        /// false.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Thread-safe version of setting the value
        /// </summary>
        /// <param name="progress"></param>
        public void SetProgress(float progress)
        {
            // Invoke waits until the UI thread has run the call; there the call finds no invoke
            // required and sets Value directly.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => this.SetProgress(progress)));
            }
            else
            {
                Value = progress;
            }
        }

        public void SetMessageText(string text)
        {
            // No support in base for setting a message
        }
        #endregion
    }
}
