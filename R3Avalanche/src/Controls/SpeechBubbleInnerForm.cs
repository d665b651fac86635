using System.Drawing;
using System.Windows.Forms;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// The borderless window that a SpeechBubble keeps over its interior, holding the bubble's
    /// content control.
    /// </summary>
    internal class SpeechBubbleInnerForm : Form
    {
        public SpeechBubbleInnerForm(Rectangle bounds)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.White;
            Bounds = bounds;
        }

        /// <summary>
        /// Shown beside the bubble without taking the focus from the user's window.
        /// </summary>
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }
    }
}
