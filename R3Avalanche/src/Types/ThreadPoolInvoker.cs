using System;
using System.Threading;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Queues an action on the thread pool; an exception it throws is logged instead of ending
	/// the process.
	/// </summary>
	public static class ThreadPoolInvoker
	{
		public static void Queue(Action action)
		{
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					DebugUtils.WriteException("Unhandled exception in a queued action", e);
				}
			});
		}
	}

	/// <summary>
	/// ThreadPoolInvoker for an action that takes three arguments.
	/// </summary>
	public static class ThreadPoolInvoker<T1, T2, T3>
	{
		public static void Queue(Action<T1, T2, T3> action, T1 argument1, T2 argument2, T3 argument3)
		{
			ThreadPoolInvoker.Queue(() => action(argument1, argument2, argument3));
		}
	}
}
