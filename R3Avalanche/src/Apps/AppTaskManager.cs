using System;
using System.Collections.Generic;
using R3.Avalanche.Types;
using R3.Avalanche.Plugin;
using R3.Avalanche.Core;
using R3.Avalanche.SimVars;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// Task ids are pre-incremented from 100, so the first task gets 101. Ids are never reused
    /// after a task closes.
    /// </summary>
    [Serializable]
    public class AppTaskManager : IAppTaskManager
    {
        //RunningTasks is complicated because if one task is created with a new thread 
        //while another is being created and the task tries to access RunningTasks,
        //a collection modified exception is thrown.
        SortedDictionary<int, IAppTask> tasks;
        int nextTaskId = 100;
        readonly object syncRoot = new object();

        public AppTaskManager()
        {
            tasks = new SortedDictionary<int, IAppTask>();
        }

        public void SetPaused(bool isNowPaused)
        {
            lock (syncRoot)
            {
                // RunningTasks is a copy, so a task that closes during the loop (and is removed
                // from tasks on this thread) does not break the enumeration.
                foreach (IAppTask task in RunningTasks)
                {
                    task.SetPaused(isNowPaused);
                }
            }
        }

        /// <summary>
        /// A snapshot of the running task objects. To avoid race conditions on accessing
        /// this array, use a local variable of this property to iterate over it.
        /// Iterating over the property directly can fail in rare circumstances if task
        /// manager is changed between iterations.
        /// </summary>
        public IAppTask[] RunningTasks
        {
            get
            {
                lock (syncRoot)
                {
                    IAppTask[] running = new IAppTask[tasks.Count];
                    tasks.Values.CopyTo(running, 0);
                    return running;
                }
            }

        }

        /// <summary>
        /// Task names must be unique among running tasks. A duplicate throws, and that task gets no
        /// id and no close handler.
        /// </summary>
        public int RegisterTask(IAppTask task)
        {
            lock (syncRoot)
            {
                if (!isTaskRunningWithName(task.TaskName))
                {
                    task.TaskID = ++nextTaskId;
                    task.OnTaskClosed += new EventHandler(onRegisteredTaskClosed);
                    tasks.Add(task.TaskID, task);
                }
                else
                {
                    throw new Exception("A task called '" + task.TaskName + "' is already running");
                }
            }
            return task.TaskID;
        }

        private bool isTaskRunningWithName(string task_name)
        {
            foreach (IAppTask task in tasks.Values)
            {
                if (task.TaskName == task_name)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsTaskRunning(string taskName)
        {
            lock (syncRoot)
            {
                return isTaskRunningWithName(taskName);
            }
        }

        public bool IsTaskRunning(int taskId)
        {
            lock (syncRoot)
            {
                return this.tasks.ContainsKey(taskId);
            }
        }

        public IAppTask GetTaskByName(string taskName)
        {
            lock (syncRoot)
            {
                foreach (IAppTask task in tasks.Values)
                {
                    if (task.TaskName == taskName)
                    {
                        return task;
                    }
                }
                return null;
            }
        }

        public event Action<string> OnTaskClosed;
        /// <summary>
        /// Subscribers are told before the task is disposed and removed, so IsTaskRunning still
        /// reports it while the event runs.
        /// </summary>
        private void onRegisteredTaskClosed(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                IAppTask task = sender as IAppTask;
                if (task != null)
                {
                    if (OnTaskClosed != null)
                    {
                        OnTaskClosed(task.TaskName);
                    }
                    // Unsubscribes so that a repeated close notification from the same task has no
                    // effect.
                    task.OnTaskClosed -= onRegisteredTaskClosed;
                    task.Dispose();
                    this.tasks.Remove(task.TaskID);
                }
            }
        }

        /// <summary>
        /// Stops all of the registered tasks.
        /// </summary>
        public void ShutdownAllTasks()
        {
            lock (syncRoot)
            {
                foreach (IAppTask task in RunningTasks)
                {
                    task.StopTask();
                }
            }
        }

        public void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
        {
            lock (syncRoot)
            {
                foreach (IAppTask task in RunningTasks)
                {
                    task.HandleShuttingDownWarning(proximity);
                }
            }
        }
    }
}
