using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The value is computed once on a background task, and readers block until it is ready.
    /// Actions queued before then run on the factory's thread.
    /// </summary>
    public class AsyncVariable<T>
    {
        /// <summary>
        /// Null once the queue has been drained. From then on, QueueTask runs actions directly on
        /// new tasks.
        /// </summary>
        private object pendingTaskLock;
        private Queue<Action<T>> pendingTasks = new Queue<Action<T>>();
        private bool isInitialised;
        private T value;
        private ExceptionDispatchInfo initExceptionDispatchInfo;

        private object waitLock = new object();

        /// <summary>
        /// Initialise an async variable with the given object factory. This object factory
        /// is invoked on its own background thread and continues on its own too.
        /// It guarantees that the object factory is only called once per variable.
        /// </summary>
        /// <param name="objectFactory"></param>
        public AsyncVariable(Func<T> objectFactory)
        {
            pendingTaskLock = new object();
            isInitialised = false;

            Task.Factory.StartNew(() => getObjectValue(objectFactory), TaskCreationOptions.PreferFairness);
        }

        private void getObjectValue(Func<T> objectFactory)
        {
            try
            {
                value = objectFactory();
            }
            catch (Exception mainEx)
            {
                Devel.LogError(mainEx, "An error occurred creating the object for an an async variable - it will be thrown next time the variable value is accessed (type {0})", typeof(T));

                initExceptionDispatchInfo = ExceptionDispatchInfo.Capture(mainEx);
            }
            finally
            {
                // Queued actions run only after a successful factory call. After a failure they
                // are never run.
                if (initExceptionDispatchInfo == null)
                {
                    try
                    {
                        processAllPendingTasks();
                    }
                    catch (Exception pendingEx)
                    {
                        Devel.LogError(pendingEx, "An error occurred continuing with pending tasks for an an async variable - it will be thrown next time the variable value is accessed (type {0})", typeof(T));

                        // Keep other exception if present
                        if (initExceptionDispatchInfo == null)
                        {
                            initExceptionDispatchInfo = ExceptionDispatchInfo.Capture(pendingEx);
                        }
                    }
                }

                // Set before PulseAll so that woken waiters see true.
                isInitialised = true;

                lock (waitLock)
                {
                    System.Threading.Monitor.PulseAll(waitLock);
                }
            }
        }

        /// <summary>
        /// Initialise an async variable with a pre-existing value
        /// </summary>
        /// <param name="value"></param>
        public AsyncVariable(T value)
        {
            // A ready value needs no queue, so QueueTask always runs actions directly.
            this.pendingTaskLock = null;
            this.value = value;
            isInitialised = true;
        }

        /// <summary>
        /// Returns true the init action has been completed and the value is available now without waiting on it
        /// </summary>
        public bool IsInitialised
        {
            get
            {
                return isInitialised;
            }
        }

        /// <summary>
        /// Gets the value of the async variable, blocking access while it loads if it needs to
        /// </summary>
        public T Value
        {
            get
            {
                // The one-second timeout covers a pulse sent between the flag check and Wait; the
                // flag is rechecked at least every second.
                while (!isInitialised)
                {
                    lock (waitLock)
                    {
                        System.Threading.Monitor.Wait(waitLock, 1000);
                    }
                }

                if (initExceptionDispatchInfo != null)
                {
                    // Create a new logging entry so that we can see where the object is accessed from in the log.
                    Devel.LogError(initExceptionDispatchInfo.SourceException, "Someone tried to access an async variable (type {0}), however it had failed to initialise. See earlier in the log for the *useful* stack trace of this exception. The version logged here is the stack trace at the time that the AsyncVariable's Value property was accessed, and doesn't give as many clues regarding the true source of the error.", typeof(T));
                    // Rethrows the original exception with its first stack trace. Every later
                    // access throws again.
                    initExceptionDispatchInfo.Throw();
                }

                // The reader may end up running leftover queued actions on its own thread.
                processAllPendingTasks();

                return value;
            }
        }

        /// <summary>
        /// Queues a task on the thread of the value. This means that it will be executed when this variable gets
        /// initialised without forcing a wait before processing any other actions.
        /// </summary>
        /// <param name="task"></param>
        public void QueueTask(Action<T> task)
        {
            if (task == null)
            {
                return;
            }

            // Lock on a local copy, then recheck the field. If the queue was drained in between,
            // fall through and run the action directly.
            object localPendingTaskLock = pendingTaskLock;
            if (localPendingTaskLock != null)
            {
                lock (localPendingTaskLock)
                {
                    if (pendingTaskLock != null)
                    {
                        pendingTasks.Enqueue(task);
                        return;
                    }
                }
            }

            // Runs on a thread-pool task, not on the caller's thread. Its exceptions are not
            // observed here.
            Task.Factory.StartNew(() => task(value), TaskCreationOptions.PreferFairness);
            return;
        }

        private void processAllPendingTasks()
        {
            if (initExceptionDispatchInfo != null)
            {
                return;
            }

            // Drains one action at a time. The lock is not held while an action runs, so QueueTask
            // can still enqueue. One action's exception is logged without stopping the rest. An
            // empty queue nulls the lock, which ends the loop and switches QueueTask to direct
            // execution.
            while (true)
            {
                Action<T> next = null;

                if (pendingTaskLock == null)
                {
                    return;
                }

                lock (pendingTaskLock)
                {
                    if (pendingTasks.Count > 0)
                    {
                        next = pendingTasks.Dequeue();
                    }
                }

                try
                {
                    if (next != null)
                    {
                        next(value);
                    }
                }
                catch (Exception e)
                {
                    Devel.CriticalWriteException(e);
                }

                lock (pendingTaskLock)
                {
                    if (pendingTasks.Count == 0)
                    {
                        pendingTaskLock = null;
                    }
                }
            }
        }
    }
}
