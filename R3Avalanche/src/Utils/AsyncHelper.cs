using System;
using System.ComponentModel;
using R3.Avalanche.Types;

namespace R3.Avalanche.Utils {
    /// <summary>
    /// For prettier ASYNC code so we don't have to use seperate threads.
    /// </summary>
    public class AsyncHelper {
        public static AsyncHelper MainInstance = new AsyncHelper();

        /// <summary>
        /// Runs guiBeforeTasks through invoker, then workAction on a pool thread, then passes its
        /// result to guiAfterTasks through invoker.
        /// </summary>
        public void DoWork(ISynchronizeInvoke invoker, Action guiBeforeTasks, ActionWithResult workAction, Action<object> guiAfterTasks) {

            // Checked before anything is queued, so a control without a handle fails the call and
            // no callback runs.
            if (invoker is System.Windows.Forms.Control && !((System.Windows.Forms.Control)invoker).IsHandleCreated) {
                Utilities.ShowError("Trying to invoke using control which the handle hasn't been created. " + Environment.StackTrace);
                throw new ArgumentException("Trying to invoke using control which the handle hasn't been created.");
            }

            // 1. Do anything you want on GUI thread
            GuiThreadInvoker.Invoke(invoker, guiBeforeTasks);

            // 2. Do the actual work on a thread from the thread pool.
            ThreadPoolInvoker.Queue(() => {
                // An exception from workAction is not caught here, so guiAfterTasks never runs for
                // that call.
                object result = workAction();

                // 3. Do anything you want on GUI thread
                doGuiAfterTask(invoker, guiAfterTasks, result);
            });
        }

        /// <summary>
        /// Failures while delivering the result, such as an invoker disposed while the work ran,
        /// are logged and dropped.
        /// </summary>
        void doGuiAfterTask(ISynchronizeInvoke invoker, Action<object> guiAfterTasks, object result) {
            try {
                GuiThreadInvoker<object>.Invoke(invoker, guiAfterTasks, result);
            } catch (Exception e) {
                Devel.DebugWriteLine("Attempting to finish job of ASyncHelper. However, invoker get disposed. The following exception can be ignored safely. \r\n" + e.ToString());
            }
        }

        /// <summary>
        /// Static version of DoWork()
        /// </summary>
        public static void DoAction(ISynchronizeInvoke invoker, Action guiBeforeTasks, ActionWithResult workAction, Action<object> guiAfterTasks) {
            MainInstance.DoWork(invoker, guiBeforeTasks, workAction, guiAfterTasks);
        }
    }

    /// <summary>
    /// Strongly typed implementation of DoWork.
    /// </summary>
    /// <typeparam name="T">The type to return.</typeparam>
    public class AsyncHelper<T> {

        /// <summary>
        /// Holds no state, so one shared instance per T serves every caller.
        /// </summary>
        public static AsyncHelper<T> MainInstance = new AsyncHelper<T>();

        public void DoWork(ISynchronizeInvoke invoker, Action guiBeforeTasks, ActionWithResult<T> workAction, Action<T> guiAfterTasks) {
            if (invoker is System.Windows.Forms.Control && !((System.Windows.Forms.Control)invoker).IsHandleCreated) {
                Utilities.ShowError("Trying to invoke using control which the handle hasn't been created. " + Environment.StackTrace);
                throw new ArgumentException("Trying to invoke using control which the handle hasn't been created.");
            }

            // 1. Do anything you want on GUI thread
            GuiThreadInvoker.Invoke(invoker, guiBeforeTasks);

            // 2. Do the actual work on a thread from the thread pool.
            ThreadPoolInvoker.Queue(() => {
                // As in the untyped version, a failure of the final invoke on the pool thread is
                // logged and dropped.
                T result = workAction();

                // 3. Do anything you want on GUI thread
                try {
                    GuiThreadInvoker<T>.Invoke(invoker, guiAfterTasks, result);
                } catch (Exception e) {
                    Devel.DebugWriteLine("Attempting to finish job of ASyncHelper. However, invoker get disposed. The following exception can be ignored safely. \r\n" + e.ToString());
                }
            });
        }

        /// <summary>
        /// Static version of DoWork()
        /// </summary>
        public static void DoAction(ISynchronizeInvoke invoker, Action guiBeforeTasks, ActionWithResult<T> workAction, Action<T> guiAfterTasks) {
            MainInstance.DoWork(invoker, guiBeforeTasks, workAction, guiAfterTasks);
        }
    }
}
