/*
 * Keeps a named set of periodic tasks, keyed by id, and one started or stopped state shared by
 * them all. Each task engine subscribes to OnStateChanged when it is built, so Start and Stop
 * reach every engine through that event rather than through the dictionary. Dictionary access and
 * state changes all happen under the one sync lock, and the event is raised while that lock is
 * held.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class DaemonManager
        : IDisposable
    {
        private object sync = new object();
        private Dictionary<string, DaemonTaskEngine> registeredTasks = new Dictionary<string, DaemonTaskEngine>();

        private DaemonTaskState state;
        public event Action OnStateChanged;

        public DaemonManager(string managerName)
        {
            ManagerName = managerName;
        }

        public void Dispose()
        {
            lock (sync)
            {
                try
                {
                    // Stopping first raises OnStateChanged while the engines are still subscribed,
                    // so their timers stop before they are disposed; a failure in one task is
                    // logged and does not halt the others.
                    Stop();

                    registeredTasks.Values.Foreach(task =>
                    {
                        try
                        {
                            task.Dispose();
                        }
                        catch (Exception e)
                        {
                            Devel.CriticalWriteException(e);
                        }
                    });
                }
                catch (Exception e)
                {
                    Devel.CriticalWriteException(e);
                }

                registeredTasks.Clear();

                // Dropping all handlers means a later Start or Stop on this manager reaches no
                // engine.
                OnStateChanged = null;
            }
        }

        public string ManagerName { get; private set; }

        public DaemonTaskState State
        {
            get
            {
                return state;
            }
            private set
            {
                lock (sync)
                {
                    // The event fires only on a real change, so calling Start twice triggers the
                    // tasks once through this path.
                    if (state != value)
                    {
                        state = value;
                        fireOnStateChanged();
                    }
                }
            }
        }

        private void fireOnStateChanged()
        {
            if (OnStateChanged != null)
            {
                OnStateChanged();
            }
        }

        public void AddTask(string taskId, Action taskAction, TimeSpan interval)
        {
            AddTask(taskId, taskAction, interval, null);
        }

        public void AddTask(string taskId, Action taskAction, TimeSpan interval, ISynchronizeInvoke invoker)
        {
            addTask(new DaemonTaskEngine(this, taskId, taskAction, interval, invoker));
        }

        private void addTask(DaemonTaskEngine task)
        {
            lock (sync)
            {
                // On a duplicate id the existing task is kept and the new engine, which already
                // subscribed to OnStateChanged in its constructor, is disposed so it unsubscribes
                // and releases its timer. A new task is synced to the current state at once, so
                // adding it to a started manager runs it immediately.
                if (!registeredTasks.ContainsKey(task.TaskId))
                {
                    registeredTasks[task.TaskId] = task;
                    task.RefreshExecution();
                }
                else
                {
                    task.Dispose();
                }
            }
        }

        public void Start()
        {
            State = DaemonTaskState.Started;
        }

        public void Stop()
        {
            State = DaemonTaskState.Stopped;
        }

        public void ModifyTaskInterval(string taskId, TimeSpan interval)
        {
            lock (sync)
            {
                if (registeredTasks.ContainsKey(taskId))
                {
                    // Unknown ids are ignored here, in RefreshExecution and in RemoveTask.
                    registeredTasks[taskId].Interval = interval;
                }
            }
        }

        public void RefreshExecution(string taskId)
        {
            lock (sync)
            {
                if (registeredTasks.ContainsKey(taskId))
                    registeredTasks[taskId].RefreshExecution();
            }
        }

        public void RemoveTask(string taskId)
        {
            lock (sync)
            {
                if (registeredTasks.ContainsKey(taskId))
                {
                    DaemonTaskEngine task = registeredTasks[taskId];
                    registeredTasks.Remove(taskId);
                    task.Dispose();
                }
            }
        }

        public bool ContainsTask(string taskId)
        {
            lock (sync)
            {
                return registeredTasks.ContainsKey(taskId);
            }
        }
    }
}
