using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// An unordered collection that holds each value once. Serializable, since WCF contracts and
	/// stored objects carry it.
	/// </summary>
	[Serializable]
	public class Set<T> : ICollection<T>
	{
		private readonly HashSet<T> items;

		public Set()
		{
			items = new HashSet<T>();
		}

		public Set(IEnumerable<T> values)
		{
			items = values == null ? new HashSet<T>() : new HashSet<T>(values);
		}

		/// <summary>
		/// True when value equals any of the candidates.
		/// </summary>
		public static bool Contains(T value, params T[] candidates)
		{
			return candidates != null && candidates.Contains(value);
		}

		/// <summary>
		/// Adds the value; a value already held is left as it is.
		/// </summary>
		public void Include(T value)
		{
			items.Add(value);
		}

		/// <summary>
		/// Removes the value; a value not held is ignored.
		/// </summary>
		public void Exclude(T value)
		{
			items.Remove(value);
		}

		/// <summary>
		/// Includes each of the values.
		/// </summary>
		public void Include(IEnumerable<T> values)
		{
			foreach (T value in values)
			{
				Include(value);
			}
		}

		/// <summary>
		/// Excludes each of the values.
		/// </summary>
		public void Exclude(IEnumerable<T> values)
		{
			foreach (T value in values)
			{
				Exclude(value);
			}
		}

		/// <summary>
		/// Includes the value unless it is null.
		/// </summary>
		public void AddNonNull(T value)
		{
			if (value != null)
			{
				Include(value);
			}
		}

		public void Add(T value)
		{
			Include(value);
		}

		public bool Remove(T value)
		{
			return items.Remove(value);
		}

		public bool Contains(T value)
		{
			return items.Contains(value);
		}

		public void Clear()
		{
			items.Clear();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T[] ToArray()
		{
			return items.ToArray();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
