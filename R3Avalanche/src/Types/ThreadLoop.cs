/*
 * Runs a caller-supplied action over and over on its own thread, which the constructor starts at
 * once. The loop checks the disposed flag before each call and stops once Dispose sets it.
 * Exceptions from the action are logged and the loop keeps running.
 */
using System;
using System.Threading;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types {
	public class ThreadLoop : IDisposable
    {
        Thread mainThread;

        bool isDisposed;
        public bool IsDisposed {
            get {
                return isDisposed;
            }
        }


        public ThreadLoop(Action oneActionLoop)
        {
            this.isDisposed = false;
            mainThread = new Thread(() => { this.threadMain(oneActionLoop); });
            mainThread.Start();
        }

        void threadMain(Action oneActionLoop)
        {
            while (!isDisposed)
            {
                try
                {
                    oneActionLoop.Invoke();
                }
                catch (Exception E)
                {
                    Devel.CriticalWriteException(E);      
                }

            }
        }

		public void Dispose()
		{
			// This only raises the flag and does not wait, so a call already under way finishes
			// before the thread exits.
			isDisposed = true;
		}
	}
}
