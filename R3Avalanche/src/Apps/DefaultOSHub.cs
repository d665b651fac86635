/*
 * Shows a borderless, topmost strip along the bottom of the primary user screen, holding a start
 * button, a taskbar area and a tray with monitor, volume and main-application icons. The owner
 * injects the start menu, taskbar, state lookup, window manager and player-experience controller
 * through properties, and the TaskBar, SimulatedOS and WindowManager setters copy values to each
 * other, so the taskbar gets them whichever is assigned first. Start menu and tray-icon requests
 * are raised again as the hub's own events. StartHub subscribes to display changes, which
 * reposition the hub and start menu, and StopHub removes that subscription and closes the volume
 * popup and start menu. Ordinary closes are cancelled, so the form stays alive until it is
 * disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using R3.Avalanche.Controls;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Class for the Hub at the bottom of the screen
    /// </summary>
    [System.ComponentModel.DesignerCategory("Form")]
    public class DefaultOSHub : Form, IAppWindowsListUI
    {
        /// <summary>
        /// The height of the main hub at the bottom of the screen
        /// </summary>
        public const int HUB_HEIGHT = 41;

        /// <summary>
        /// The height of the windows start menu
        /// </summary>
        public const int STARTMENU_HEIGHT = 600;

        /// <summary>
        /// The width of the windows start menu
        /// </summary>
        public const int STARTMENU_WIDTH = 500;

        /// <summary>
        /// Fill-docked panel that becomes the parent of the injected taskbar; it is disabled while
        /// paused.
        /// </summary>
        private Panel taskBarArea;
        /// <summary>
        /// Right-docked tray panel holding the three icons; it is disabled together with
        /// taskBarArea while paused.
        /// </summary>
        public Panel sysTray;
        private PictureBox avalancheIcon;
        public SkinButton startBtn;
        private ButtonSkin startButtonSkin;

        /// <summary>
        /// Required designer variable for serialization
        /// </summary>
		private System.ComponentModel.IContainer components;

        /// <summary>
        /// The reference to the main class is stored here
        /// </summary>
        private ISimulatedOsStateLookup simOS;
        /// <summary>
        /// Mirrors the volume form's Visible state and is updated only by
        /// volumeControlForm_VisibleChanged; a tray click reads it to decide between showing and
        /// hiding.
        /// </summary>
        private bool _isVolumeControlShowing;

		/// <summary>
		/// Reference to volume control form.
		/// </summary>
        private VolumeControlForm volumeControlForm;

        /// <summary>
        /// Kept so that a taskbar assigned later through TaskBar receives the same window manager.
        /// </summary>
        private IAppWindowManager windowManager;

        /// <summary>
        /// Event raised when avalanche is requested to show application procedures - e.g., the Help=>Procedures menu option was invoked.
        /// </summary>
        public event EventHandler OnViewProceduresRequested;

        /// <summary>
        /// Event raised when application requests to show Avalanche application.
        /// </summary>
        public event EventHandler OnMainApplicationShowRequested;

        /// <summary>
        /// Event raised when application request to start help on Avalanche application.
        /// </summary>
        public event EventHandler OnMainApplicationHelpRequested;

		/// <summary>
		/// Assigned once through StartMenu; updateLocation places it directly above the hub.
		/// </summary>
		private R3.Avalanche.SimApp.Common.StartMenuWpf startMenu;
		private PictureBox volumeIcon;
        private DefaultOSTaskBar taskBar;
        private PictureBox monitorIcon;
        private IPlayerExperienceController playerExperienceController;

		/// <summary>
		/// Constructor
		/// </summary>
		public DefaultOSHub()
		{
			InitializeComponent();

            // The start menu is still null at this point, so only the hub itself is placed; the
            // menu is positioned later by OnShown or a display change.
            updateLocation();
		}

        protected override CreateParams CreateParams
        {
            get
            {
                // WS_EX_TOOLWINDOW keeps the hub out of the real Windows taskbar and the Alt+Tab
                // list.
                var cp = base.CreateParams;
                // WS_EX_TOOLWINDOW
                cp.ExStyle |= 0x00000080;
                return cp;
            }
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Recomputed on show so that a start menu injected after construction is positioned
            // too.
            this.updateLocation();
        }

        /// <summary>
        /// With primary bounds (0,0,1920,1080), the hub lands at (0,1039) with size 1920x41, and
        /// the menu Top becomes ApplyDpiScaleY(1039) - 600, so its bottom edge meets the hub's top;
        /// only the menu coordinates are DPI-scaled, while its width and height are the raw
        /// constants.
        /// </summary>
        private void updateLocation()
        {
            Rectangle primary = DisplayManager.GetUserScreen(0).Bounds;

            SetBoundsCore(primary.Left, primary.Bottom - HUB_HEIGHT, primary.Width, HUB_HEIGHT, BoundsSpecified.All);

            if (this.startMenu != null)
            {
                startMenu.Start();
                startMenu.Left = WindowsUtils.ApplyDpiScaleX(primary.Left);
                startMenu.Top = WindowsUtils.ApplyDpiScaleY(primary.Bottom - HUB_HEIGHT) - STARTMENU_HEIGHT;
                startMenu.Width = STARTMENU_WIDTH;
                startMenu.Height = STARTMENU_HEIGHT;
            }
        }

        /// <summary>
        /// Designer layout, whose sizes are replaced at runtime by updateLocation; WinForms docks
        /// controls in reverse z-order, so the later-added start button (Left) and tray (Right)
        /// claim their edges first and taskBarArea fills what remains.
        /// </summary>
        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DefaultOSHub));
            this.taskBarArea = new System.Windows.Forms.Panel();
            this.sysTray = new System.Windows.Forms.Panel();
            this.monitorIcon = new System.Windows.Forms.PictureBox();
            this.volumeIcon = new System.Windows.Forms.PictureBox();
            this.avalancheIcon = new System.Windows.Forms.PictureBox();
            this.startBtn = new R3.Avalanche.Controls.SkinButton();
            this.startButtonSkin = new R3.Avalanche.Controls.ButtonSkin();
            this.sysTray.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monitorIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.volumeIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.avalancheIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // taskBarArea
            // 
            this.taskBarArea.BackgroundImage = global::R3.Avalanche.SimApp.SimAppResources.TaskBarTile;
            this.taskBarArea.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskBarArea.Location = new System.Drawing.Point(51, 0);
            this.taskBarArea.Name = "taskBarArea";
            this.taskBarArea.Size = new System.Drawing.Size(1163, 41);
            this.taskBarArea.TabIndex = 4;
            // 
            // sysTray
            // 
            this.sysTray.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(232)))), ((int)(((byte)(235)))), ((int)(((byte)(244)))));
            this.sysTray.BackgroundImage = global::R3.Avalanche.SimApp.SimAppResources.SysTrayTile;
            this.sysTray.Controls.Add(this.monitorIcon);
            this.sysTray.Controls.Add(this.volumeIcon);
            this.sysTray.Controls.Add(this.avalancheIcon);
            this.sysTray.Dock = System.Windows.Forms.DockStyle.Right;
            this.sysTray.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.sysTray.Location = new System.Drawing.Point(1214, 0);
            this.sysTray.Name = "sysTray";
            this.sysTray.Size = new System.Drawing.Size(173, 41);
            this.sysTray.TabIndex = 2;
            this.sysTray.Text = "Avalanche Simulated Applications";
            // 
            // monitorIcon
            // 
            this.monitorIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.monitorIcon.BackColor = System.Drawing.Color.Transparent;
            this.monitorIcon.Image = global::R3.Avalanche.SimApp.SimAppResources.SwapDisplays;
            this.monitorIcon.Location = new System.Drawing.Point(46, 10);
            this.monitorIcon.Name = "monitorIcon";
            this.monitorIcon.Size = new System.Drawing.Size(42, 23);
            this.monitorIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.monitorIcon.TabIndex = 1;
            this.monitorIcon.TabStop = false;
            this.monitorIcon.Click += new System.EventHandler(this.monitorIcon_Click);
            // 
            // volumeIcon
            // 
            this.volumeIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.volumeIcon.BackColor = System.Drawing.Color.Transparent;
            this.volumeIcon.Image = global::R3.Avalanche.SimApp.SimAppResources.VolumeIcon;
            this.volumeIcon.Location = new System.Drawing.Point(100, 11);
            this.volumeIcon.Name = "volumeIcon";
            this.volumeIcon.Size = new System.Drawing.Size(20, 20);
            this.volumeIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.volumeIcon.TabIndex = 1;
            this.volumeIcon.TabStop = false;
            this.volumeIcon.Click += new System.EventHandler(this.volumeIcon_Click);
            // 
            // avalancheIcon
            // 
            this.avalancheIcon.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.avalancheIcon.BackColor = System.Drawing.Color.Transparent;
            this.avalancheIcon.Image = global::R3.Avalanche.SimApp.SimAppResources.ShowAvalanche;
            this.avalancheIcon.Location = new System.Drawing.Point(135, 14);
            this.avalancheIcon.Name = "avalancheIcon";
            this.avalancheIcon.Size = new System.Drawing.Size(21, 16);
            this.avalancheIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.avalancheIcon.TabIndex = 0;
            this.avalancheIcon.TabStop = false;
            this.avalancheIcon.Click += new System.EventHandler(this.avalancheIcon_Click);
            // 
            // startBtn
            // 
            this.startBtn.BackColor = System.Drawing.Color.Transparent;
            this.startBtn.BevelSize = 2;
            this.startBtn.ColorAll = System.Drawing.Color.Gray;
            this.startBtn.ColorDisabled = System.Drawing.Color.Gray;
            this.startBtn.ColorDown = System.Drawing.Color.LightGray;
            this.startBtn.ColorDownHilite = System.Drawing.Color.White;
            this.startBtn.ColorOver = System.Drawing.Color.LightGray;
            this.startBtn.ColorOverHilite = System.Drawing.Color.Silver;
            this.startBtn.ColorUp = System.Drawing.Color.Gray;
            this.startBtn.Dock = System.Windows.Forms.DockStyle.Left;
            this.startBtn.Flat = false;
            this.startBtn.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.startBtn.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(40)))), ((int)(((byte)(40)))), ((int)(((byte)(40)))));
            this.startBtn.Glyph = null;
            this.startBtn.GlyphAlign = R3.Avalanche.Controls.GlyphAlignment.TextLeft;
            this.startBtn.GlyphTextGap = 3;
            this.startBtn.Inset = 6;
            this.startBtn.Location = new System.Drawing.Point(0, 0);
            this.startBtn.Name = "startBtn";
            this.startBtn.Size = new System.Drawing.Size(51, 41);
            this.startBtn.Skin = this.startButtonSkin;
            this.startBtn.StickyDownState = false;
            this.startBtn.TabIndex = 3;
            this.startBtn.Click += new System.EventHandler(startBtn_Click);
            // 
            // startButtonSkin
            // 
            this.startButtonSkin.BottomBorder = 0;
            this.startButtonSkin.DisabledImage = null;
            this.startButtonSkin.DownImage = global::R3.Avalanche.SimApp.SimAppResources.StartButton_Down;
            this.startButtonSkin.FocusImage = global::R3.Avalanche.SimApp.SimAppResources.StartButton_Focus;
            this.startButtonSkin.LeftBorder = 0;
            this.startButtonSkin.OverImage = global::R3.Avalanche.SimApp.SimAppResources.StartButton_Over;
            this.startButtonSkin.RightBorder = 0;
            this.startButtonSkin.TopBorder = 0;
            this.startButtonSkin.UpImage = global::R3.Avalanche.SimApp.SimAppResources.StartButton_Normal;
            // 
            // DefaultOSHub
            //
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1387, 41);
            this.ControlBox = false;
            this.Controls.Add(this.taskBarArea);
            this.Controls.Add(this.startBtn);
            this.Controls.Add(this.sysTray);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(348, 638);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(10000, HUB_HEIGHT);
            this.MinimizeBox = false;
            this.Name = "DefaultOSHub";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Simulated Tasks";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DefaultOSHub_FormClosing);
            this.sysTray.ResumeLayout(false);
            this.sysTray.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.monitorIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.volumeIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.avalancheIcon)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The start button is not disabled here; instead its click handler returns early while
        /// IsPaused is true.
        /// </summary>
        public void SetPaused(bool isNowPaused)
        {
            this.taskBarArea.Enabled = !isNowPaused;
            this.sysTray.Enabled = !isNowPaused;
        }

        /// <summary>
        /// Gets or sets the start menu for the main simulated OS - it is a WPF WinForms control host
        /// </summary>
        public R3.Avalanche.SimApp.Common.StartMenuWpf StartMenu 
        {
            get { return this.startMenu; }
            set 
            {
                // The setter subscribes to the new menu's three request events and never
                // unsubscribes, and a null value throws at the first subscription.
                Devel.Assert(this.startMenu == null, "Cannot set start menu twice on DefaultOSHub");
                this.startMenu = value;
                this.startMenu.OnViewProceduresRequested += this.avalancheViewProceduresRequested;
                this.startMenu.OnMainApplicationShowRequested += this.avalancheShowRequested;
                this.startMenu.OnMainApplicationHelpRequested += this.avalancheHelpRequested;
            }
        }

        /// <summary>
        /// Gets or sets taskbar control (singular)
        /// </summary>
        public DefaultOSTaskBar TaskBar
        {
            get { return this.taskBar; }
            set 
            {
                // A null value only clears the field; a non-null taskbar is reparented and
                // receives whatever simOS and windowManager are held at that moment.
                this.taskBar = value;
                if (this.taskBar != null)
                {
                    // Parenting into taskBarArea and fill-docking makes the taskbar occupy the
                    // space between the start button and the tray.
                    this.taskBar.Parent = this.taskBarArea;
                    this.taskBar.Dock = System.Windows.Forms.DockStyle.Fill;
                    this.taskBar.WindowManager = this.windowManager;
                    this.taskBar.SimulatedOS = this.simOS;
                }
            }
        }

        public IPlayerExperienceController PlayerExperienceController
        {
            get { return this.playerExperienceController; }
            set { this.playerExperienceController = value; }
        }

		/// <summary>
		/// Start button event
		/// </summary>
		/// <param name="sender">object sending the event</param>
		/// <param name="e">event args</param>
		private void startBtn_Click(object sender, EventArgs e)
		{
            // SimulatedOS must be assigned before the button can be clicked, and clicks are
            // ignored while paused.
            if (this.simOS.IsPaused)
                return;
            
            if (this.startMenu == null)
            {
                // Clicking before a start menu has been assigned throws here rather than failing
                // silently.
                throw new Exception("No start menu specified!");
            }
            this.startMenu.ToggleVisibility();
        }


        /// <summary>
        /// Reference to the main simulated OS object.
        /// </summary>
        public ISimulatedOsStateLookup SimulatedOS
        {
            get { return this.simOS; }
            set 
            { 
                // Forwarded so that an already attached taskbar sees the same state lookup as the
                // hub.
                this.simOS = value;
                if (this.taskBar != null)
                {
                    this.taskBar.SimulatedOS = value;
                }
            }
        }

        public IAppWindowManager WindowManager
        {
            get { return this.windowManager; }
            set
            {
                this.windowManager = value;
                if (this.taskBar != null)
                {
                    this.taskBar.WindowManager = value;
                }
            }
        }

		/// <summary>
		/// Event handler for Avalanche Icon request to show Avalanche Controller.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void avalancheIcon_Click(object sender, System.EventArgs e)
		{
            // The tray icon and the start menu's show request share this path to
            // OnMainApplicationShowRequested.
            this.avalancheShowRequested();
        }

        private void avalancheViewProceduresRequested()
        {
            // Each of these raisers does nothing without subscribers and passes null as the
            // EventArgs.
            if (this.OnViewProceduresRequested != null)
                this.OnViewProceduresRequested(this, null);
        }

        private void avalancheShowRequested()
        {
            if (this.OnMainApplicationShowRequested != null)
                this.OnMainApplicationShowRequested(this, null);
        }

        private void avalancheHelpRequested()
        {
            if (this.OnMainApplicationHelpRequested != null)
                this.OnMainApplicationHelpRequested(this, null);
        }

		/// <summary>
		/// Event handler for Volume control icon on system tray.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void volumeIcon_Click(object sender, EventArgs e)
		{
            // Showing goes through GuiThreadInvoker.CallSafely, while hiding calls Hide directly.
            if (!_isVolumeControlShowing) 
            {
                GuiThreadInvoker.CallSafely(this, showVolumeControl);                
            }
            else 
            {
                hideVolumeControl();
            }
        }
		
		/// <summary>
		/// Creates and displays the volume control.
		/// </summary>
		private void showVolumeControl()
		{
            // Created lazily on the first show and reused afterwards; StopHub closes it and clears
            // the field, so a later show builds a new one.
            if (volumeControlForm == null) 
            {
                volumeControlForm = new VolumeControlForm();
                volumeControlForm.PlayerExperienceController = this.playerExperienceController;

                volumeControlForm.TopMost = true;

                // Hide form when it loses focus
                volumeControlForm.Deactivate += volumeControlForm_Deactivate;
                // Losing activation hides the form, and VisibleChanged keeps
                // _isVolumeControlShowing in step with every hide or show.
                volumeControlForm.VisibleChanged += volumeControlForm_VisibleChanged;
            }

            int btnLeft = this.Right;
            int btnTop = this.Top;
			
            int droppedDownWidth = 100;
            int droppedDownHeight = 285;
            // With hub Right = 1920 and Top = 1039, the popup is placed at (1820, 754) with size
            // 100x285, right-aligned with the hub and resting on its top edge.
            WindowsUtils.MoveWindow(volumeControlForm, btnLeft - droppedDownWidth, btnTop - droppedDownHeight, droppedDownWidth, droppedDownHeight);
            WindowsUtils.ShowWindowAndBringToFrontWithoutStealingFocus(volumeControlForm);
        }

        private void volumeControlForm_VisibleChanged(object sender, EventArgs e)
        {
            // Reads false once the form reference has been cleared.
            this._isVolumeControlShowing = this.volumeControlForm?.Visible ?? false;
        }

        private void volumeControlForm_Deactivate(object sender, EventArgs e)
        {
            this.hideVolumeControl();
        }

        private void hideVolumeControl() 
        {
            this.volumeControlForm?.Hide();
        }


        private void monitorIcon_Click(object sender, EventArgs e)
        {
            // Any repositioning of the hub afterwards comes only through
            // handleDisplaySettingsChanged, which is subscribed between StartHub and StopHub.
            DisplayManager.SwapPrimaryAndSecondaryScreens();
        }

        public void StartHub()
        {
            // Pairs with StopHub; each call adds one more subscription.
            DisplayManager.OnDisplaySettingsChanged += handleDisplaySettingsChanged;
        }

        public void StopHub()
        {
            DisplayManager.OnDisplaySettingsChanged -= handleDisplaySettingsChanged;

            // Close the volume control, if it has been created
            if (volumeControlForm != null)
            {
                volumeControlForm.Close();
                // Cleared so that showVolumeControl creates a fresh form next time.
                volumeControlForm = null;
            }

            //Close the start menu if it exists
            if (this.startMenu != null)
            {
                // The field is kept after closing, and the StartMenu setter does not expect a
                // second menu to be assigned.
                this.startMenu.Close();
            }
        }

        private void handleDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Update hub's location
            updateLocation();
        }

        /// <summary>
        /// As a result, ShutdownOperatingSystem's Close leaves the hub hidden rather than
        /// destroyed.
        /// </summary>
        private void DefaultOSHub_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes other than application exit and session end are cancelled, so Close only
            // hides in effect. The form is released through Dispose.
            e.Cancel = e.CloseReason != CloseReason.ApplicationExitCall
                && e.CloseReason != CloseReason.WindowsShutDown;
        }
    }
}
