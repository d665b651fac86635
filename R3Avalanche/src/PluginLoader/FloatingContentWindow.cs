/*
 * Shows a borderless window with no taskbar button that sits over another form and follows it.
 * Setting TargetForm moves the Move, SizeChanged and Disposed handlers to the new form and
 * repositions the window at once. RefreshPosition runs on the UI thread: it places the window at
 * the target's location plus Offset, sizes it from the target's client area, and makes the target
 * its owner so it stays in front. The window hides while the target is minimized or absent.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace R3.Avalanche.PluginLoader
{
    /// <summary>
    /// Floating content is used by plugins for windows to dock in Avalanche
    /// </summary>
    public class FloatingContentWindow : Form
    {
        [DllImport("user32.dll")]
        private static extern int SetWindowLong (IntPtr hWnd, int nIndex, int dwNewLong);

        private System.ComponentModel.IContainer components = null;

        private Form targetForm;
        private Point offset = Point.Empty;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public FloatingContentWindow ()
        {
            InitializeComponent ();
            
            // Starts hidden; only RefreshPosition makes it visible, once a non-minimized target is
            // set.
            Visible = false;
        }

        /// <summary>
        /// Dispose resources.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                targetForm = null;
                components.Dispose ();
            }
            base.Dispose (disposing);
        }

        /// <summary>
        /// For .NET Remoting, a null lease means this object's lifetime never expires.
        /// </summary>
        public override object InitializeLifetimeService ()
        {
            // keep it alive until parent is alive
            return null;
        }

        /// <summary>
        /// Form to track for position
        /// </summary>
        public Form TargetForm
        {
            get { return targetForm; }
            // Handlers are detached from the old form before attaching to the new one, so a
            // replaced form no longer moves this window.
            set
            {
                if (targetForm != null)
                {
                    targetForm.Move -= targetForm_Move;
                    targetForm.Disposed -= targetForm_Disposed;
                    targetForm.SizeChanged -= targetForm_SizeChanged;
                }

                targetForm = value;

                if (targetForm != null)
                {
                    targetForm.Move += targetForm_Move;
                    targetForm.Disposed += targetForm_Disposed;
                    targetForm.SizeChanged += targetForm_SizeChanged;
                }

                RefreshPosition ();
            }
        }

        private void targetForm_SizeChanged (object sender, EventArgs e)
        {
            RefreshPosition ();
        }

        private void targetForm_Disposed (object sender, EventArgs e)
        {
            // Clearing TargetForm detaches the handlers, and the RefreshPosition call that follows
            // hides this window.
            TargetForm = null;
        }

        /// <summary>
        /// Location offset from the parent form
        /// </summary>
        public Point Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        
        private void targetForm_Move (object sender, EventArgs e)
        {
            RefreshPosition ();
        }

        private void RefreshPosition ()
        {
            // Checked first because invoking on a disposed control throws.
            if (IsDisposed)
            {
                return;
            }
            
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the refresh.
                Invoke (new Action (RefreshPosition));
                return;
            }

            if (targetForm != null)
            {
                if (targetForm.WindowState != FormWindowState.Minimized)
                {
                    // move and resize the window
                    Point location = targetForm.Location;
                    location.Offset (offset);

                    Size size = targetForm.Size;
                    Size clientSize = targetForm.ClientSize;
                    int borderSize = 8;

                    // Example: with a client size of 800×600 and an offset of (0,30), the window
                    // becomes 800 wide and 600+8−30 = 578 high. Both sizes are clamped at 0.
                    size = new Size (Math.Max (clientSize.Width, 0),
                        Math.Max (clientSize.Height + borderSize - offset.Y, 0));

                    Location = location;
                    Size = size;
                    Visible = true;

                    // bring in front
                    bringWindowToBeJustInFrontOf (targetForm, this);
                }
                else
                {
                    Hide ();
                }
            }
            else
            {
                Hide ();
            }
        }

        private void bringWindowToBeJustInFrontOf (Form formToMove, Form formItShouldBeInFrontOf)
        {
            const int GWL_HWNDPARENT = -8;
            // Setting GWL_HWNDPARENT makes the first form the owner of the second. Windows keeps
            // an owned window above its owner, so this window stays in front of the target.
            SetWindowLong (formItShouldBeInFrontOf.Handle, GWL_HWNDPARENT, (int)formToMove.Handle);
        }

        private void InitializeComponent ()
        {
            this.SuspendLayout ();
            // 
            // FloatingContentWindow
            // 
            this.AutoScaleDimensions = new SizeF (6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new Size (495, 376);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FloatingContentWindow";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "FloatingContentWindow";
            this.ResumeLayout (false);
        }
    }
}
