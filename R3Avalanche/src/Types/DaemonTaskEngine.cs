/*
 * Runs one action repeatedly for a DaemonManager using a one-shot timer that is re-armed after
 * each run, so runs never overlap and the interval counts from the end of one run to the start of
 * the next. Manager state changes arrive through OnStateChanged: stopping halts the timer,
 * starting runs the action at once on a thread-pool task and then lets the timer take over. When
 * an invoker is given, both timed and immediate runs go through it.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    class DaemonTaskEngine : IDisposable
    {
        private DaemonManager manager;
        private System.Timers.Timer timer;

        private DaemonTaskState internalState;

        public string TaskId { get; private set; }
        public Action TaskAction { get; private set; }

        public DaemonTaskEngine(DaemonManager manager, string taskId, Action taskAction, TimeSpan interval, ISynchronizeInvoke invoker)
        {
            this.manager = manager;

            TaskId = taskId;
            TaskAction = taskAction;

            timer = new System.Timers.Timer();
            if (invoker != null)
                timer.SynchronizingObject = invoker;
            timer.Interval = interval.TotalMilliseconds;
            timer.AutoReset = false;
            timer.Stop();
            timer.Elapsed += timer_Elapsed;

            this.manager.OnStateChanged += manager_OnStateChanged;
        }

        public TimeSpan Interval
        {
            get
            {
                return TimeSpan.FromMilliseconds(timer.Interval);
            }
            set
            {
                timer.Interval = value.TotalMilliseconds;
            }
        }

        void manager_OnStateChanged()
        {
            RefreshExecution();
        }

        private readonly object _instantTaskSync = new object();

        public void RefreshExecution()
        {
            // Whether or not the state changed, Stopped stops the timer and Started triggers an
            // immediate run; internalState is written only on a change, and timer_Elapsed reads it
            // to decide whether to re-arm.
            DaemonTaskState task_state = internalState;
            DaemonTaskState newState = manager.State;

            if (task_state != newState)
            {
                internalState = manager.State;

                switch (newState)
                {
                    case DaemonTaskState.Stopped:
                        timer.Stop();
                        break;

                    case DaemonTaskState.Started:
                        triggerTaskImmediately();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                switch (newState)
                {
                    case DaemonTaskState.Stopped:
                        timer.Stop();
                        break;

                    case DaemonTaskState.Started:
                        triggerTaskImmediately();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void triggerTaskImmediately()
        {
            // Stopping first drops a pending timed run, so the immediate run replaces it rather
            // than adding another.
            timer.Stop();

            lock (_instantTaskSync)
            {
                _instantTaskNeedTrigger = true;
            }

            Task.Factory.StartNew(doInstantTask);
        }

        /// <summary>
        /// The flag is cleared under the lock before each run and the loop repeats only if it was
        /// set again, so several triggers arriving during one run lead to one more run, not one per
        /// trigger.
        /// </summary>
        private void doInstantTask()
        {
            while (true)
            {
                lock (_instantTaskSync)
                {
                    if (!_instantTaskNeedTrigger)
                        break;

                    _instantTaskNeedTrigger = false;
                }

                Action action = () => timer_Elapsed(null, null);

                // Null sender and args suffice because timer_Elapsed uses neither; going through
                // the invoker keeps immediate runs on the same context as timed ones.
                ISynchronizeInvoke invoker = timer.SynchronizingObject;
                if (invoker != null)
                {
                    invoker.Invoke(action, null);
                }
                else
                {
                    action();
                }
            }
        }

        private readonly object _executionLock = new object();
        private bool _instantTaskNeedTrigger;
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The lock serialises timed and immediate runs; an exception from the action is logged
            // and swallowed so the timer is still re-armed.
            lock (_executionLock)
            {
                try
                {
                    if (TaskAction != null)
                    {
                        TaskAction();
                    }
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }

                // Copying the field to a local guards against Dispose setting it to null between
                // the check and Start.
                var t = timer;
                if (t != null && internalState == DaemonTaskState.Started)
                {
                    t.Start();
                }
            }
        }

        public void Dispose()
        {
            try
            {
                // Unsubscribing first stops manager state changes reaching this engine; clearing
                // TaskAction afterwards makes any run still queued do nothing.
                if (manager != null)
                {
                    manager.OnStateChanged -= manager_OnStateChanged;
                    manager = null;
                }

                if (timer != null)
                {
                    timer.Stop();
                    timer.Elapsed -= timer_Elapsed;
                    timer.Dispose();
                    timer = null;
                }

                TaskAction = null;
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
        }

        public override string ToString()
        {
            return String.Format("Background task for {0}", TaskId);
        }
    }
}
