/*
 * Tracks registered app tasks, with RegisterTask returning an int id and lookups available by name
 * or by id. Pause state and shutdown warnings are passed to the manager, and OnTaskClosed carries
 * a string.
 */
using System;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
    public interface IAppTaskManager
    {
        event Action<string> OnTaskClosed;

        void SetPaused(bool isNowPaused);
        IAppTask[] RunningTasks { get; }
        int RegisterTask(IAppTask task);
        bool IsTaskRunning(string taskName);
        bool IsTaskRunning(int taskId);
        IAppTask GetTaskByName(string taskName);
        void ShutdownAllTasks();
        void HandleShuttingDownWarning(ExerciseEndingProximity proximity);
    }
}
