/*
 * Shows a tool window with a message label and a thin progress bar. ProgressPercentage uses -1 to
 * mean no bar: setting -1 hides the bar, any other value shows it and passes the value on, and
 * reading gives -1 while the bar is hidden, which it is when the window is created.
 */
using System.Windows.Forms;


namespace R3.Avalanche.Controls
{
    public partial class ProgressWindow : Form
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }

        public string ProgressText
        {
            get
            {
                return this.progressLabel.Text;
            }
            set
            {
                this.progressLabel.Text = value;
            }
        }

        public float ProgressPercentage
        {
            get
            {
                return (!this.progressBar.Visible ? -1f : this.progressBar.Value);
            }
            set
            {
                // Only exactly -1 hides the bar; another negative such as -0.5 shows it, and the
                // bar's own clamp turns it into 0.
                if ((double)value == -1d)
                {
                    this.progressBar.Hide();
                    return;
                }
                if (!this.progressBar.Visible)
                {
                    this.progressBar.Show();
                }
                // Skipping an equal value avoids setting the bar again and repainting it for no
                // change.
                if ((double)value != (double)this.progressBar.Value)
                {
                    this.progressBar.Value = value;
                }
            }
        }
    }
}
