using System;
using System.Collections;
using System.Collections.Generic;
using R3.Avalanche.Apps;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Strongly typed collection of Application Command items.
	/// </summary>
	[Serializable]
	public class AppCommandCollection : CollectionBase, ICloneable
	{
		/// <summary>
		/// Gets or sets the Item as indexed by position in the collection.
		/// </summary>
		public IAppCommand this[int index]
		{
			// The cast cannot fail for stored items, because the hooks below reject anything that
			// is not an IAppCommand.
			get { return ((IAppCommand)List[index]); }
			set { List[index] = value; }
		}

		/// <summary>
		/// Adds an item to the AppCommandCollection.
		/// </summary>
		/// <param name="value">The item value to be added to the collection..</param>
		public int Add(IAppCommand value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Gets the index in the AppCommandCollection of the specified item value.
		/// </summary>
		/// <param name="value">The item Value to locate in the collection.</param>
		/// <returns>0-based index of the item if found; otherwise, -1.</returns>
		public int IndexOf(IAppCommand value)
		{
			return (List.IndexOf(value));
		}

		/// <summary>
		/// Inserts an item value into the AppCommandCollection at the specified position.
		/// </summary>
		/// <param name="index">The 0-based index of the the insertion point.</param>
		/// <param name="value">The item value to be be inserted into the collection.</param>
		public void Insert(int index, IAppCommand value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes an item from the AppCommandCollection.
		/// </summary>
		/// <param name="value">The item value to be removed from the collection.</param>
		public void Remove(IAppCommand value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// Returns <b>true</b> if the specified item exists in the collection.
		/// </summary>
		/// <param name="value">The item Value to locate in the collection.</param>
		public bool Contains(IAppCommand value)
		{
			// If value is not in the collection, Contains will return false.
			return (List.Contains(value));
		}

		#region Overrides from CollectionBase 

		/// <summary>
		/// Performs additional custom processes before inserting a new element into the collection.
		/// </summary>
		/// <param name="index">The new 0-based index of the new list element.</param>
		/// <param name="value">The new value of the element at index.</param>
		protected override void OnInsert(int index, object value)
		{
			// A null value also fails this type test, so null is rejected.
			if (!(value is IAppCommand))
				throw new ArgumentException("value must be of type IAppCommand.", "value");
		}

		/// <summary>
		/// Performs additional custom processes when removing an element from the AppCommandCollection.
		/// </summary>
		/// <param name="index">The 0-based index of the element to remove.</param>
		/// <param name="value">The value of the element to remove from index.</param>
		protected override void OnRemove(int index, object value)
		{
			if (! (value is IAppCommand))
				throw new ArgumentException("value must be of type IAppCommand.", "value");
		}

		/// <summary>
		/// Performs additional custom processes before setting a value in the AppCommandCollection.
		/// </summary>
		/// <param name="index">The 0-based index containing oldValue.</param>
		/// <param name="oldValue">The value to replace with newValue.</param>
		/// <param name="newValue">The new value of the element at index.</param>
		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (! (newValue is IAppCommand))
				throw new ArgumentException("newValue must be of type IAppCommand.", "newValue");
		}

		/// <summary>
		/// Performs additional custom processes when validating a value.
		/// </summary>
		/// <param name="value">The object to validate.</param>
		/// <exception cref="ArgumentException"><b>value</b> is not a IAppCommand object.</exception>
		protected override void OnValidate(object value)
		{
			// OnValidate runs for every add, insert, set and remove, so each of these writes a
			// line to standard output.
			Console.Out.WriteLine("validating value = {0}", value);
			if (value is IAppCommand == false)
				throw new ArgumentException("value must be of type IAppCommand.");
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Returns a copy of this collection holding the same contained elements.
		/// </summary>
		/// <returns>A copy of this collection holding the same contained elements.</returns>
		public object Clone()
		{
			// Shallow copy: the new list holds the same command instances.
			AppCommandCollection results = new AppCommandCollection();
			for (int i = 0; i < base.List.Count; ++i)
			{
				// Add validates again, so copying prints one line per item.
				results.Add(this[i]);
			}
			return results;
		}

		#endregion
	}
}
