/*
 * Windows Forms base window that implements IAppWindow by forwarding its members to the form, and
 * reports window events to attached IAppWindowEventListener objects. Listeners are added and
 * removed under the sync lock. Activation, close and dispose notices loop over a snapshot of the
 * list, while caption-change notices loop over the live list. Dispose first tells listeners the
 * window is disposed and then clears the list. Subclasses override the virtual defaults for
 * pausing, monitor and screen preferences, start, stop, state changes and shutdown warnings, and
 * icon images at 20 or 32 pixels are built on demand and cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Core;
using R3.Avalanche.Windows;

namespace R3.Avalanche.Plugin.UI
{
    /// <summary>
    ///     Default base implementation for <see cref="IAppWindow"/>.
    /// </summary>
    public class AppWindowBase : ManagedForm, IAppWindow
    {
        /// <summary>
        /// Created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private Container components = null;

        private int taskId = 0;

        /// <summary>
        /// Returned by getIconImage whenever the form has no Icon.
        /// </summary>
        private Image defaultIcon;

        /// <summary>
        /// Constructs a new AppWindowBase object.
        /// </summary>
        public AppWindowBase()
        {
            InitializeComponent();

            defaultIcon = Properties.Resources.AvalancheLogo16x16;

            Closed += new EventHandler(window_Closed);
            Activated += new EventHandler(window_Activated);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Any exception during disposal is shown in a message box and copied to the clipboard
            // instead of being thrown.
            try
            {
                if (disposing)
                {
                    // Monitor locks are re-entrant, so broadcastWindowDisposed can take sync again
                    // on this thread without deadlocking; listeners are notified before the list
                    // is cleared.
                    lock (sync)
                    {
                        broadcastWindowDisposed();
                        windowEventListeners.Clear();
                    }

                    if (components != null)
                        components.Dispose();
                }

                base.Dispose(disposing);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Clipboard.SetText(ex.ToString());
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // AppWindowBase
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "AppWindowBase";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Application Window";
            this.ResumeLayout(false);

        }
        #endregion



        #region IAppWindow Members

        /// <summary>
        /// Each explicit member forwards to the Form member of the same name, so callers holding
        /// only IAppWindow get standard form behaviour.
        /// </summary>
        void IAppWindow.Show( )
        {
            this.Show();
        }

        void IAppWindow.Close( )
        {
            this.Close();
        }

        void IAppWindow.BringToFront( )
        {
            this.BringToFront();
        }


        void IAppWindow.SendToBack( )
        {
            this.SendToBack();
        }

        bool IAppWindow.Visible
        {
            get { return this.Visible; }
        }

        bool IAppWindow.Enabled
        {
            get { return this.Enabled; }
            set { this.Enabled = value; }
        }

        void IAppWindow.SetBounds(int left, int top, int width, int height)
        {
            this.SetBounds(left, top, width, height);
        }

        #endregion IAppWindow Members

        /// <summary>
        /// Provides default implementation for the SetPaused method.  This implementation simply Enables/Disables the window.
        /// </summary>
        public virtual void SetPaused(bool isNowPaused)
        {
            // Unpausing always sets Enabled to true, even if the window was disabled for some
            // other reason.
            this.Enabled = !isNowPaused;
        }

        /// <summary>
        /// Guards windowEventListeners for attach, detach and every broadcast.
        /// </summary>
        private object sync = new object();

        #region Broadcast handling for app window events

        void broadcastWindowDisposed()
        {
            lock (sync)
            {
                // Looping over a copy lets a handler detach itself or others without breaking the
                // enumeration; the re-entrant lock lets that detach run on the same thread.
                var copy = new List<IAppWindowEventListener>(windowEventListeners);
                foreach (var listener in copy)
                {
                    listener.HandleWindowDisposed(this);
                }
            }
        }

        void window_Activated(object sender, System.EventArgs e)
        {
            lock (sync)
            {
                var copy = new List<IAppWindowEventListener>(windowEventListeners);
                foreach (var listener in copy)
                {
                    listener.HandleWindowActivated(this);
                }
            }
        }

        void window_Closed(object sender, EventArgs e)
        {
            lock (sync)
            {
                var copy = new List<IAppWindowEventListener>(windowEventListeners);
                foreach (var listener in copy)
                {
                    listener.HandleWindowClosed(this);
                }
            }
        }

        /// <summary>
        /// Duplicates are allowed, and List.Remove takes out only the first match, so a listener
        /// attached twice needs two detaches.
        /// </summary>
        private List<IAppWindowEventListener> windowEventListeners = new List<IAppWindowEventListener>();
        public void AttachAppWindowEventListener(IAppWindowEventListener listener)
        {
            lock (sync)
            {
                this.windowEventListeners.Add( listener );
            }
        }
        public void DetachAppWindowEventListener(IAppWindowEventListener listener)
        {
            lock (sync)
            {
                this.windowEventListeners.Remove(listener);
            }
        }

        #endregion Broadcast handling for app window events


        /// <summary>
        /// Returns the prefered monitor on which this application window should be launched.
        /// </summary>
        public int GetMonitor()
        {
            int width = SystemInformation.PrimaryMonitorSize.Width;

            // Treats monitors as primary-width strips from X=0: with a 1920-pixel primary, X=2500
            // gives 2500/1920 = 1. Integer division truncates toward zero, so X=-100 gives 0.
            return Location.X / width;
        }

        /// <summary>
        /// Set the prefered monitor on which this application window should be launched, 
        /// where 0 indicates the primary monitor, 1 for the next monitor and so on.
        /// </summary>
        public virtual int PreferredMonitor
        {
            // Defaults to monitor 1, the one after the primary in the numbering above.
            get { return 1; }
        }

        /// <summary>
        /// Gets the prefered screen position for the application window, used for screen centering.
        /// </summary>
        public virtual ScreenPositioningStyle PreferredScreenPosition
        {
            get
            {
                return ScreenPositioningStyle.ScreenCenter;
            }
        }


        public virtual void MakeActiveAndVisible()
        {
            makeWindowActiveAndVisible();
        }

        private void makeWindowActiveAndVisible()
        {
            Show();
            BringToFront();
            // Show does not restore a minimized window, so its state is set back to Normal.
            if (this.WindowState == System.Windows.Forms.FormWindowState.Minimized)
            {
                this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            }
            // Setting TopMost on and then off raises the window above other top-level windows
            // without leaving it pinned on top.
            if (!this.TopMost)
            {
                this.TopMost = true;
                this.TopMost = false;
            }
            Activate();
        }


        /// <summary>
        /// Gets or sets the window caption.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public virtual string WindowCaption
        {
            get { return this.Text; }
            set
            {
                // Sets base.Text rather than Text, so only one caption-change notice is sent
                // instead of two.
                base.Text = value;
                fireWindowCaptionChanged();
            }
        }

        /// <summary>
        /// Gets or sets the window caption.  Note that this is included just to avoid confusion with WindowCaption.  
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                fireWindowCaptionChanged();
            }
        }

        /// <summary> 
        /// This is used in the call to StopExercise in case the user intiates 
        /// from a browser and is running in the browser control they can get 
        /// some code back that re-enables their keyboard. 
        /// </summary> 
        public string UniqueWindowId
        {
            get { return uniqueWindowId; }
        }


        /// <summary>
        /// A new GUID per window instance, fixed for the window's lifetime.
        /// </summary>
        private readonly string uniqueWindowId = Guid.NewGuid().ToString();

        public int TaskID
        {
            get { return taskId; }
            set { taskId = value; }
        }


        /// <summary>
        /// Holds the last icon image built, at whichever size was asked for most recently.
        /// </summary>
        private Image iconImage = null;
        public Image IconImageSmall
        {
            get
            {
                return getIconImage(20);
            }
        }
        public Image IconImageMedium
        {
            get
            {
                return getIconImage(32);
            }
        }
        Image getIconImage(int widthAndHeight)
        {
            // Rebuilds when nothing is cached, or when a form Icon exists and the cached width
            // differs; for example, after IconImageSmall caches a 20x20 image, IconImageMedium
            // redraws at 32x32 and replaces it. With no Icon, the default image is returned
            // whatever size was asked for.
            if (iconImage == null || (Icon != null && iconImage.Width != widthAndHeight))
            {
                if (Icon != null)
                {
                    // The form Icon is scaled into a new square bitmap of the requested side.
                    Bitmap bmp = new Bitmap(widthAndHeight, widthAndHeight);
                    Graphics g = Graphics.FromImage(bmp);
                    g.DrawImage(Icon.ToBitmap(), 0, 0, widthAndHeight, widthAndHeight);
                    iconImage = bmp;
                }
                else
                {
                    iconImage = defaultIcon;
                }
            }

            return iconImage;
        }


        /// <summary>
        /// Empty hook; subclasses override it to react to application state changes.
        /// </summary>
        public virtual void HandleAppStateChanged(AppStateChange change)
        {

        }

        /// <summary>
        /// Empty hooks; subclasses override Start and Stop to begin and end their own work.
        /// </summary>
        public virtual void Start()
        {

        }
        public virtual void Stop()
        {
        }

        public virtual void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
        {
            // Only the VerySoon proximity acts: the window is minimized and disabled. Every other
            // value leaves it unchanged.
            if (proximity == ExerciseEndingProximity.VerySoon)
            {
                this.WindowState = FormWindowState.Minimized;
                Enabled = false;
            }
        }

        private void fireWindowCaptionChanged()
        {
            lock (sync)
            {
                // Unlike the other broadcasts, this loops over the live list, so a handler that
                // attaches or detaches a listener here makes the enumerator throw
                // InvalidOperationException.
                foreach (IAppWindowEventListener listener in this.windowEventListeners)
                {
                    listener.HandleWindowCaptionChanged(this);
                }
            }
        }
    }
}
