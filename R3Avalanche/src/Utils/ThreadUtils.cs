/*
 * Blocks the calling thread for the given milliseconds by waiting on an event nothing sets.
 */
using System.Threading;

namespace R3.Avalanche.Utils
{
	public static class ThreadUtils
	{
		public static void Sleep( int millisecondsTimeout )
		{
			using ( AutoResetEvent wait = new AutoResetEvent( false ) )
			{
				wait.WaitOne( millisecondsTimeout );
			}
		}
	}
}
