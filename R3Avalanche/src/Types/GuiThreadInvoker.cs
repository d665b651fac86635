using System;
using System.ComponentModel;
using System.Windows.Forms;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Runs an action on the thread of an invoker (a control or form). Invoke queues it without
	/// waiting, InvokeAndWait waits for it; both run it at once when already on that thread.
	/// CallSafely is Invoke for an invoker that may be gone: it does nothing for a disposed
	/// control or one without a window handle, and logs what the action throws.
	/// </summary>
	public static class GuiThreadInvoker
	{
		public static void Invoke(ISynchronizeInvoke invoker, Action action)
		{
			if (invoker.InvokeRequired)
			{
				invoker.BeginInvoke(action, null);
			}
			else
			{
				action();
			}
		}

		public static void InvokeAndWait(ISynchronizeInvoke invoker, Action action)
		{
			if (invoker.InvokeRequired)
			{
				invoker.Invoke(action, null);
			}
			else
			{
				action();
			}
		}

		public static void CallSafely(ISynchronizeInvoke invoker, Action action)
		{
			Control control = invoker as Control;
			if (invoker == null || (control != null && (control.IsDisposed || !control.IsHandleCreated)))
			{
				return;
			}
			try
			{
				Invoke(invoker, () =>
				{
					try
					{
						action();
					}
					catch (Exception e)
					{
						DebugUtils.WriteException("Exception in an action called on the GUI thread", e);
					}
				});
			}
			catch (Exception e)
			{
				DebugUtils.WriteException("Could not call an action on the GUI thread", e);
			}
		}
	}

	/// <summary>
	/// GuiThreadInvoker for an action that takes one argument.
	/// </summary>
	public static class GuiThreadInvoker<T>
	{
		public static void Invoke(ISynchronizeInvoke invoker, Action<T> action, T argument)
		{
			GuiThreadInvoker.Invoke(invoker, () => action(argument));
		}
	}

	/// <summary>
	/// GuiThreadInvoker for an action that takes two arguments.
	/// </summary>
	public static class GuiThreadInvoker<T1, T2>
	{
		public static void CallSafely(ISynchronizeInvoke invoker, Action<T1, T2> action, T1 argument1, T2 argument2)
		{
			GuiThreadInvoker.CallSafely(invoker, () => action(argument1, argument2));
		}
	}
}
