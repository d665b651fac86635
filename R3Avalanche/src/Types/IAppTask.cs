/*
 * Describes an app task that can be started, stopped, paused, resumed and disposed. It has a
 * settable id and name, exposes its main window, raises OnTaskClosed, and receives plugin commands
 * and shutdown-proximity warnings.
 */
using System;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.SimVars;

namespace R3.Avalanche.Types
{
    public interface IAppTask
    {
        event EventHandler OnTaskClosed;
        
        IAppWindow MainWindow { get; }
        void SetPaused(bool isNowPaused);
        int TaskID { get; set; }
        string TaskName { get; set; }        
        void StartTask();
        void StopTask();
        void HandleShuttingDownWarning(ExerciseEndingProximity proximity);
        void PauseTask();
        void ResumeTask();
        void Dispose();
        void ExecutePluginCommand(PluginCommandEffect effect);
    }
}
