using System;
using System.Threading;

namespace R3.Avalanche.Utils {
    /// <summary>
    /// Implements the 'Using' pattern to make it easy to use a Mutex (and release it
    /// based upon leaving the scope).
    /// </summary>
    public class AutoMutex : IDisposable {
        private Mutex myMutex;

        /// <summary>
        /// Blocks until the named, machine-wide mutex is acquired, waiting in one-second slices
        /// with no overall timeout.
        /// </summary>
        public AutoMutex(string mutexName) {
            bool mutexCreatedOK;
            myMutex = new Mutex(false, mutexName, out mutexCreatedOK);

            do {
            } while (!myMutex.WaitOne(1000));
        }

        /// <summary>
        /// Must be called on the thread that acquired the mutex; ReleaseMutex throws on any other
        /// thread.
        /// </summary>
        public void Dispose() {
            myMutex.ReleaseMutex();
            myMutex.Dispose();
        }
    }
}
