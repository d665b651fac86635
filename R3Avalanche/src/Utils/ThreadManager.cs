using System;
using System.Threading;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// This class allows tasks to be added, and forced to shut down later.
	/// </summary>
	public class ThreadManager
	{
		private bool isDisposed = false;
		private object sync = new object();

		private Dictionary<int, Thread> managedThreads = new Dictionary<int, Thread>();

		public ThreadManager()
		{
		}

		/// <summary>
		/// After Dispose, new tasks are silently dropped, while running ones continue.
		/// </summary>
		public void AddTask( Action action )
		{
			if ( isDisposed )
			{
				return;
			}

			Thread newThread = new Thread( () => managedMainThread( action ) );
			newThread.Name = "Thread Manager Added Task";
			newThread.Start();

			lock ( sync )
			{
				managedThreads[newThread.ManagedThreadId] = newThread;
			}
		}

		private void managedMainThread( Action action )
		{
			try
			{
				action.Invoke();
			}
			catch ( Exception ex )
			{
				Devel.CriticalWriteException( ex );
			}

			lock ( sync )
			{
				// Each thread removes itself by its own id, whether the action finished or threw.
				managedThreads.Remove( Thread.CurrentThread.ManagedThreadId );
			}
		}

		public void AbortAllTasks()
		{
			Dictionary<int, Thread> threadsCopy;
			lock ( sync )
			{
				// Copied and cleared under the lock, and aborted outside it, so exiting threads
				// can still take the lock to remove themselves.
				threadsCopy = new Dictionary<int, Thread>( managedThreads );
				managedThreads.Clear();
			}

			foreach ( Thread thread in threadsCopy.Values )
			{
				try
				{
					// Any live thread is aborted, including one inside Sleep or Wait
					// (WaitSleepJoin).
					if ( thread.IsAlive )
					{
						// no point killing it otherwise
						thread.Abort();
					}
				}
				catch ( ThreadAbortException )
				{
				}
			}
		}

		public void Dispose()
		{
			isDisposed = true;
		}
	}
}
