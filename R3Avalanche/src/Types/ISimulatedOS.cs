using System;
using System.Windows.Forms;
using R3.Avalanche.Apps;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An interface for a client where the end-user can use the main application displayed on the primary screen.
    /// </summary>
    public interface ISimulatedOS : ISimulatedOsStateLookup, IDisposable
    {
        /// <summary>
        /// Occurs when user browses task submission
        /// </summary>
        event EventHandler OnViewProceduresRequested;

        /// <summary>
        /// Occurs when user tries to pick an app from OS
        /// </summary>
        event EventHandler OnMainApplicationShowRequested;

        /// <summary>
        /// Occurs when user requests help for shell app.
        /// </summary>
        event EventHandler OnMainApplicationHelpRequested;

        /// <summary>
        /// Whether the OS is currently hiding from the displays beneath, and hiding its own activity.
        /// </summary>
        void SetPaused(bool isNowPaused);

        /// <summary>
        /// Initialise Operating Systems facilities based on the facilities already brewed manually by the caller.
        /// </summary>
        void InitOperatingSystem(IAppTaskStarter task_starter, IAppTaskManager task_manager, IAppWindowManager window_manager, IPlayerExperienceController player_experience_controller);

        /// <summary>
        /// Using the new 2013 available-screen-area metric, ask the OS (and by extension the underlying Windows
        /// task bar etc) to have a native-Win32 border around an edge of space in the multi-monitor space of the desktop.
        /// The padding elements are specified in pixels.
        /// </summary>
        void SetReservedScreenPadding(int user_screen_index, Padding padding);

        /// <summary>
        /// Update the OS menu from the latest list of available apps as detected by client communications
        /// </summary>
        void RegisterAvailableApps(AppDetails[] available_apps);

        /// <summary>
        /// Bring up the shell on the facilitator/donotmirror monitor. Initially, this would be the OS start key
        /// over the MAIN_SHELL_MONITOR, and may become a different shell app on the shell-state-monitor at a later time,
        /// in a sense, abanodon the 'main shell' built-in function.
        /// </summary>
        void ShowOperatingSystem();

        /// <summary>
        /// When the workspace says we must quit.
        /// </summary>
        void HandleShuttingDownWarning(ExerciseEndingProximity proximity);

        /// <summary>
        /// When the workspace says we must quit.
        /// </summary>
        ExerciseEndingProximity SystemShutdownProximity { get; }

        /// <summary>
        /// When the workspace says we must quit, we might do so with permission first.
        /// </summary>
        void ShutdownOperatingSystem();

        /// <summary>
        /// The avalanche screen was just brought back to the foreground on this machine, so if the Windows tb lamp
        /// needs to bring up something new or overlap us at the last minute, this should be a way for that to happen.
        /// </summary>
        void HandleScreenActivated();
    }

    /// <summary>
    /// Represents the status of the Simulated OS for remote components.
    /// </summary>
    public interface ISimulatedOsStateLookup
    {
        /// <summary>
        /// OS is currently hiding from the computer OS and hiding its activity.
        /// </summary>
        bool IsPaused { get; }
    }
}
