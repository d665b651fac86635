/*
 * Replaces System.Timers.Timer with a timer whose ticks never overlap. Each period runs on a fresh
 * one-shot System.Timers.Timer, and the next one is created only after the Elapsed handlers
 * return, so the gap between ticks is the interval plus the handler's run time. Ticks are raised
 * on the thread pool, or marshalled through SynchronizingObject when it reports that an invoke is
 * needed. Enabled, Start, Stop and disposal change state under syncRoot, and startInternalTimer
 * may only be called once stopInternalTimer has cleared isRunning.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace System.Timers
{
    public class Timer2
    {
        private System.Timers.Timer internalTimer;
        private int interval;
        private bool autoReset;
        private bool isDisposed;
        /// <summary>
        /// isRunning tracks whether an internal timer object exists; isEnabled holds the caller's
        /// request and is cleared by stopInternalTimer once a non-repeating timer has fired.
        /// </summary>
        private bool isRunning;
        private bool isEnabled;
        private object syncRoot = new object();
        private ISynchronizeInvoke synchronizingObject;

        public Timer2()
        {
            interval = 100;
            autoReset = true;
            isDisposed = false;
            isRunning = false;
        }

        private void handleInternalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Task.Run(new Action(fireElapsedEvent));
        }

        private void fireElapsedEvent()
        {
            bool okToFire = false;
            lock (syncRoot)
            {
                // State is sampled under the lock, but handlers run outside it, so a handler
                // invoked on a UI thread cannot deadlock against that thread calling Stop or
                // Enabled.
                okToFire = !isDisposed && isEnabled && isRunning && Elapsed != null;
            }
            if (okToFire)
            {
                if (synchronizingObject != null && synchronizingObject.InvokeRequired && Elapsed != null)
                {
                   try
                   {
                       // Invoke blocks until the handler has run on the synchronizing object's
                       // thread, so re-arming below still waits for it; handlers receive null
                       // event args.
                       synchronizingObject.Invoke((Action)(() => Elapsed(this, null)), null);
                   }
                    catch(ObjectDisposedException)
                   {
                       // caused by application ending just before invoke call
                   }
                }
                else if (Elapsed != null)
                {
                    Elapsed(this, null);
                }
            }
            lock (syncRoot)
            {
                // Re-arms only after the handlers finish: with Interval 100 and a handler taking
                // 30 ms, the next tick comes about 130 ms after the previous one started.
                // Otherwise the timer is torn down, which for AutoReset false also clears
                // isEnabled.
                if (autoReset && isEnabled && !isDisposed)
                {
                    stopInternalTimer();
                    startInternalTimer();
                }
                else
                {
                    stopInternalTimer();
                }
            }  
        }

        public int Interval
        {
            get { return interval; }
            // A running timer ignores a change; the new value takes effect when startInternalTimer
            // next creates an internal timer.
            set { this.interval = value; }
        }

        public bool AutoReset
        {
            get { return autoReset; }
            set { this.autoReset = value; }
        }

        public bool Enabled
        {
            get 
            {
                lock (syncRoot)
                {
                    return isEnabled;
                }
            }
            set 
            {
                lock (syncRoot)
                {
                    if (isEnabled != value)
                    {
                        this.isEnabled = value;
                        // Acts only on a change of state: enabling when nothing runs creates an
                        // internal timer, and disabling a running one tears it down.
                        if (isEnabled && !isRunning)
                        {
                            startInternalTimer();
                        }
                        else if (!isEnabled && isRunning)
                        {
                            stopInternalTimer();
                        }
                    }
                }
            }
        }

        public ISynchronizeInvoke SynchronizingObject
        {
            get { return synchronizingObject; }
            set { this.synchronizingObject = value; }
        }

        public event EventHandler<System.Timers.ElapsedEventArgs> Elapsed;

        public void Start()
        {
            lock (syncRoot)
            {
                // Turning the timer off and on again drops any running countdown and starts a full
                // interval afresh; Monitor locks are re-entrant, so the nested lock in Enabled
                // does not block.
                Enabled = false;
                Enabled = true;
            }
        }

        private void startInternalTimer()
        {
            if (!isRunning)
            {
                internalTimer = new System.Timers.Timer(interval);
                internalTimer.AutoReset = false;
                internalTimer.Elapsed += new ElapsedEventHandler(handleInternalTimerElapsed);
                internalTimer.Start();
                isRunning = true;
            }
            else
            {
                throw new ArgumentException("Timer should never be started until internal timer has already been removed - make sure you've called stopInternalTimer first");
            }
        }

        private void stopInternalTimer()
        {
            if (isRunning)
            {
                internalTimer.Elapsed -= new ElapsedEventHandler(handleInternalTimerElapsed);
                internalTimer.Stop();
                internalTimer.Dispose();
                internalTimer = null;
                isRunning = false;
                if (!autoReset)
                {
                    isEnabled = false;
                }
            }
        }

        public void Dispose()
        {
            // Disposal is queued on the thread pool, so a tick already under way may finish after
            // Dispose returns; isDisposed then stops any further firing.
            Task.Run(new Action(dispose));
        }

        private void dispose()
        {
            lock (syncRoot)
            {
                isDisposed = true;
                isEnabled = false;
                stopInternalTimer();
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                Enabled = false;
            }
        }
    }
}
