using System;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// What happened to an item of an aware collection.
	/// </summary>
	public enum ChangeEventType
	{
		Add,
		Remove,
		ChildChanged
	}

	/// <summary>
	/// Tells which item of a collection changed, and how.
	/// </summary>
	public class ChangeEventArgs<T> : EventArgs
	{
		public ChangeEventArgs(ChangeEventType eventType, T item)
		{
			EventType = eventType;
			Item = item;
		}

		public ChangeEventType EventType { get; private set; }

		public T Item { get; private set; }
	}

	public delegate void ChangeEventHandler<T>(object sender, ChangeEventArgs<T> e);
}
