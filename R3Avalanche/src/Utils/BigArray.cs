using System;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// A large array kept as a list of chunks, so that no single allocation or serialized array
	/// has to hold it all.
	/// </summary>
	[Serializable]
	public class BigArray<T>
	{
		public const int CHUNK_SIZE = 1024 * 1024;

		private readonly List<T[]> chunks = new List<T[]>();
		private long length;

		/// <summary>
		/// The chunks, in order; every one but the last holds CHUNK_SIZE elements.
		/// </summary>
		public IList<T[]> Chunks
		{
			get { return chunks.AsReadOnly(); }
		}

		public long Length
		{
			get { return length; }
		}

		/// <summary>
		/// Appends count elements of values.
		/// </summary>
		public void Append(T[] values, int count)
		{
			int done = 0;
			while (done < count)
			{
				int used = (int)(length % CHUNK_SIZE);
				if (used == 0)
				{
					chunks.Add(new T[0]);
				}
				T[] last = chunks[chunks.Count - 1];
				int take = Math.Min(CHUNK_SIZE - used, count - done);
				Array.Resize(ref last, used + take);
				Array.Copy(values, done, last, used, take);
				chunks[chunks.Count - 1] = last;
				done += take;
				length += take;
			}
		}

		public T this[long index]
		{
			get { return chunks[(int)(index / CHUNK_SIZE)][index % CHUNK_SIZE]; }
			set { chunks[(int)(index / CHUNK_SIZE)][index % CHUNK_SIZE] = value; }
		}
	}
}
