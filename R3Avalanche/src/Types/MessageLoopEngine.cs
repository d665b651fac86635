/*
 * Runs a Windows Forms message loop on its own STA thread and exposes a control created on that
 * thread, so callers can marshal work onto it. The thread starts lazily the first time Invoker is
 * read. Under the sync lock, that read starts the thread and polls every 100 ms for up to a minute
 * until the loop has published its control. The loop pumps messages with DoEvents every 50 ms
 * until Dispose sets IsDisposed. It then clears the invoker and destroys the control.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Controls a dedicated thread containing a message loop in which Windows Forms
    /// controls are created, stored and destroyed
    /// </summary>
    public class MessageLoopEngine : IDisposable
    {
        #region Private Fields

        private Thread mainThread;
        private Control invoker;
        private string loopName;

        #endregion

        #region Constructors

        public MessageLoopEngine() : this(null)
        {
        }

        object sync = new object();

        /// <summary>
        /// Creates a new instance; the message loop thread is started on first use of the invoker
        /// </summary>
        public MessageLoopEngine(string loopName)
        {
            // if a loop name has been specified, we rename the thread
            this.loopName = loopName;

            IsDisposed = false;
        }

        #endregion

        private void createInvoker()
        {
            mainThread = new Thread(new ThreadStart(mainLoop));
            mainThread.SetApartmentState(ApartmentState.STA);
            mainThread.Name = loopName;

            mainThread.Start();

            // The caller blocks while holding the lock; if the control is not published within a
            // minute, the reader of Invoker gets a TimeoutException.
            wait(TimeSpan.FromMinutes(1), () => invoker == null, new TimeoutException());
        }

        private static void wait(TimeSpan timeout, Func<bool> notFinishedCondition, Exception timeoutException)
        {
            DateTime startWaiting = DateTime.UtcNow;
            while (notFinishedCondition())
            {
                if (DateTime.UtcNow - startWaiting >= timeout)
                {
                    throw timeoutException;
                }

                Thread.Sleep(100);
            }
        }

        public Control Invoker
        {
            get 
            { 
                lock (sync)
                {
                    if (IsDisposed)
                    {
                        return null;
                    }

                    if (invoker == null)
                    {
                        createInvoker();
                    }

                    return invoker;
                }
            }
        }

        public bool IsDisposed { get; private set; }

        private class ManagedApplicationContext : ApplicationContext
        {
            protected override void Dispose(bool disposing)
            {
                ExitThread();
                base.Dispose(disposing);
            }
        }

        private void mainLoop()
        {
            using (Control control = new Control())
            {
                // Reading Handle forces the window handle to be created on this thread before the
                // control is published, so calls marshalled through it run on this loop.
                IntPtr h = control.Handle;
                invoker = control;
                try
                {
                    // IsDisposed is read without the lock; after Dispose the loop ends on its next
                    // pass, and exceptions raised while pumping are swallowed so the loop keeps
                    // running.
                    while (!IsDisposed)
                    {
                        try
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    invoker = null;
                }
            }
        }

        #region Public Methods

        public void Dispose()
        {
            lock (sync)
            {
                // This only sets the flag; the loop thread sees it on its next pass and disposes
                // the control itself, and Invoker returns null from then on.
                IsDisposed = true;
            }
        }

        #endregion
    }
}
