using System;
using System.ComponentModel;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Runs an action on the GUI thread of Invoker: Do waits for it, DoWithoutBlocking queues it.
	/// With no Invoker, or when already on the GUI thread, the action runs at once.
	/// </summary>
	public static class GuiAction
	{
		public static ISynchronizeInvoke Invoker { get; set; }

		public static void Do(Action action)
		{
			ISynchronizeInvoke invoker = Invoker;
			if (invoker != null && invoker.InvokeRequired)
			{
				invoker.Invoke(action, null);
			}
			else
			{
				action();
			}
		}

		public static void DoWithoutBlocking(Action action)
		{
			ISynchronizeInvoke invoker = Invoker;
			if (invoker != null && invoker.InvokeRequired)
			{
				invoker.BeginInvoke(action, null);
			}
			else
			{
				action();
			}
		}
	}

	/// <summary>
	/// GuiAction for an action that takes one argument.
	/// </summary>
	public static class GuiAction<T>
	{
		public static void Do(Action<T> action, T argument)
		{
			GuiAction.Do(() => action(argument));
		}

		public static void DoWithoutBlocking(Action<T> action, T argument)
		{
			GuiAction.DoWithoutBlocking(() => action(argument));
		}
	}

	/// <summary>
	/// Runs an action on a background thread and returns at once.
	/// </summary>
	public static class AsyncAction
	{
		public static void Do(Action action)
		{
			ThreadPoolInvoker.Queue(action);
		}
	}
}
