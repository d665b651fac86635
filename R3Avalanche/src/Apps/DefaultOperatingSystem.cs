/*
 * Builds and owns the simulated OS chrome, made up of the hub form, a WPF start menu and a
 * taskbar, and serves as the state lookup that the hub and taskbar query. InitOperatingSystem must
 * run first: it stores the host services, hides the real Windows taskbar, and creates and wires
 * the three pieces. ShowOperatingSystem then shows the hub and starts display tracking, and
 * ShutdownOperatingSystem ends all tasks, stops and hides the hub, and restores the Windows
 * taskbar. Request events from the hub are raised again with this object as sender, and pause and
 * shutdown-warning calls are recorded here before being pushed to the task manager, hub, start
 * menu and taskbar.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using R3.Avalanche.Controls;
using R3.Avalanche.Core;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
	/// <summary>
	/// Default simulated operating system: hub, start menu and taskbar
	/// </summary>
    public class DefaultOperatingSystem : ISimulatedOS, ISimulatedOsStateLookup
    {
        private DefaultOSHub mainHub;
        private DefaultOSTaskBar taskBar;
        private R3.Avalanche.SimApp.Common.StartMenuWpf startMenu;
        private IAppTaskStarter taskStarter;
        private IAppTaskManager taskManager;
        private IAppWindowManager windowManager;
        private IPlayerExperienceController playerExperienceController;
        private bool shuttingDownSoon = false;
        /// <summary>
        /// Set by HandleShuttingDownWarning and exposed through SystemShutdownProximity.
        /// </summary>
        private ExerciseEndingProximity systemShutdownProximity = ExerciseEndingProximity.None; // ISimulatedOsStateLookup
        /// <summary>
        /// Read by the hub's start button through IsPaused.
        /// </summary>
        private bool isPaused = false; // ISimulatedOsStateLookup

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

        public DefaultOperatingSystem()
            : base()
        {
        }

        // ISimulatedOS
        public void Dispose()
        {
            if(this.mainHub != null)
            {
                this.mainHub.OnMainApplicationShowRequested -= this.mainHub_OnAvalancheShowRequested;
                this.mainHub.OnMainApplicationHelpRequested -= this.mainHub_OnAvalancheHelpRequested;
                // The hub is disposed rather than closed because its FormClosing cancels ordinary
                // closes.
                this.mainHub.Dispose();
                this.mainHub = null;
            }
            if(this.startMenu != null)
            {
                // Only the reference is dropped here; the start menu itself is closed by the hub's
                // StopHub.
                this.startMenu = null;
            }
            if(this.taskBar != null)
            {
                this.taskBar.Dispose();
                this.taskBar = null;
            }
        }

        // ISimulatedOS
        public void InitOperatingSystem(IAppTaskStarter task_starter, IAppTaskManager task_manager, IAppWindowManager window_manager, IPlayerExperienceController player_experience_controller)
        {
            this.taskStarter = task_starter;
            this.taskManager = task_manager;
            this.windowManager = window_manager;
            this.playerExperienceController = player_experience_controller;

            // If windows is not set to "combine taskbar buttons, never" then force the taskbar not visible
            // so that we don't conflit with simulated app window size and position
            WindowsUtils.SetTaskBarVisible(false);

            // Create simulated OS "chrome": sys-tray area and task window area
            this.mainHub = new DefaultOSHub();
            // Set before the taskbar is attached; the hub's TaskBar setter then copies this lookup
            // to the taskbar.
            this.mainHub.SimulatedOS = this;
            this.mainHub.PlayerExperienceController = player_experience_controller;
            this.mainHub.OnViewProceduresRequested += mainHub_OnViewProceduresRequested;
            this.mainHub.OnMainApplicationShowRequested += mainHub_OnAvalancheShowRequested;
            this.mainHub.OnMainApplicationHelpRequested += mainHub_OnAvalancheHelpRequested;
            this.mainHub.TopMost = true;

            this.startMenu = new R3.Avalanche.SimApp.Common.StartMenuWpf();
            // Assigned exactly once, because the hub's StartMenu setter expects a single menu.
            this.mainHub.StartMenu = this.startMenu;


            this.taskBar = new DefaultOSTaskBar();
            // The TaskBar setter also copies the hub's own window manager, which is still null
            // because hub.WindowManager is never assigned.
            this.mainHub.TaskBar = this.taskBar;

            this.startMenu.TaskStarter = task_starter;
            // Supplies the real window manager that the TaskBar setter could not pass on.
            this.taskBar.WindowManager = window_manager;
        }

        // ISimulatedOS
        public void SetReservedScreenPadding(int user_screen_index, System.Windows.Forms.Padding padding)
        {
            // Screen 0 always reserves at least the hub's height at the bottom: padding (0,0,0,10)
            // becomes (0,0,0,41), while (5,0,0,60) stays unchanged; other screens use
            // Padding.Empty, so only negative sides are raised to 0.
            Padding defaultTaskBarPadding = (user_screen_index == 0) ? new Padding(0, 0, 0, DefaultOSHub.HUB_HEIGHT) : Padding.Empty;
            Padding scale = new Padding(Math.Max(padding.Left, defaultTaskBarPadding.Left),
                                        Math.Max(padding.Top, defaultTaskBarPadding.Top),
                                        Math.Max(padding.Right, defaultTaskBarPadding.Right),
                                        Math.Max(padding.Bottom, defaultTaskBarPadding.Bottom));

            this.windowManager.SetReservedScreenPadding(user_screen_index, scale);
        }

        // ISimulatedOS
        public void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
        {
            // Stored before forwarding, so lookups made during the forwarded calls already see the
            // new proximity.
            this.systemShutdownProximity = proximity;

            taskManager.HandleShuttingDownWarning(proximity);
            startMenu.HandleShuttingDownWarning(proximity);
            // At Ending, tasks are paused and the taskbar is disabled, but isPaused and the hub's
            // panels are left as they were.
            if ( proximity == ExerciseEndingProximity.Ending )
            {
                taskManager.SetPaused(true);
                taskBar.Enabled = false;
            }
        }

        // ISimulatedOSStateLookup
        public ExerciseEndingProximity SystemShutdownProximity
        {
            get { return this.systemShutdownProximity; }
        }

        // ISimulatedOSStateLookup
        public bool IsPaused
        {
            get { return this.isPaused; }
        }

        // ISimulatedOS
        public void SetPaused(bool isNowPaused)
        {
            // The flag is set first, so the hub's start-button check reads the new value.
            this.isPaused = isNowPaused;
            this.taskManager.SetPaused(isNowPaused);
            this.mainHub.SetPaused(isNowPaused);
        }

        private void mainHub_OnViewProceduresRequested(object sender, EventArgs e)
        {
            // The hub's sender is replaced with this object when the event is raised again.
            if (this.OnViewProceduresRequested != null)
                this.OnViewProceduresRequested(this, null);
        }

        private void mainHub_OnAvalancheShowRequested(object sender, EventArgs e)
        {
            if (this.OnMainApplicationShowRequested != null)
                this.OnMainApplicationShowRequested(this, null);
        }

        private void mainHub_OnAvalancheHelpRequested(object sender, EventArgs e)
        {
            if (this.OnMainApplicationHelpRequested != null)
                this.OnMainApplicationHelpRequested(this, null);
        }

        // ISimulatedOS
        public void RegisterAvailableApps(Plugin.AppDetails[] available_apps)
        {
            // Get a sorted list of applications
            List<Plugin.AppDetails> app_list = new List<Plugin.AppDetails>(available_apps ?? new Plugin.AppDetails[0]);
            // A null array is treated as empty, and the order comes from the default comparison of
            // AppDetails.
            app_list.Sort();

            this.startMenu.RegisterAvailableApps(app_list.ToArray());
        }

        // ISimulatedOS
        public void ShowOperatingSystem()
        {
            mainHub.Show();
            // Refresh repaints immediately, and StartHub then begins following display changes.
            mainHub.Refresh();
            this.mainHub.StartHub();
        }

        // ISimulatedOS
        public void ShutdownOperatingSystem()
        {
            // Tasks are shut down before the hub stops listening and its start menu and volume
            // popup are closed.
            this.taskManager.ShutdownAllTasks();

            this.mainHub.StopHub();
            this.mainHub.Hide();
            // Because FormClosing cancels this close unless the application is exiting, the hub
            // stays hidden until Dispose runs.
            this.mainHub.Close();

            // Restore windows theme's taskbar visibility
            WindowsUtils.SetTaskBarVisible(true);
        }

        // ISimulatedOS
        public void HandleScreenActivated()
        {
            // Does nothing before InitOperatingSystem or while the hub is hidden.
            if (this.mainHub != null && this.mainHub.Visible)
            {
                ScreenUtils.BringToFrontWithoutActivating(this.mainHub);
            }
        }
    }
}
