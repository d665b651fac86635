/*
 * List-backed storage value with the same pattern as the dictionary variant: each mutating member
 * changes the inner list and calls handleValueChanged, and reads are unlocked. The whole list
 * travels as one serialized byte array for sync pull, push and change comparison.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps.Base
{
	[Serializable]
	public class StorageList<T> : InternalPluginStorageValueBase<IStorageList<T>>, IStorageList<T> 
	{
		/// <summary>
		/// Replaced wholesale by SyncPushBytesArray and by deserialization.
		/// </summary>
		List<T> dataList = new List<T>();
		
		public StorageList()
		{
		}
		
		protected override IStorageList<T> createNewInstance(byte[] contentBytes)
		{
			// Null bytes make an empty list, so compared snapshots are never null.
			return new StorageList<T>() {dataList = deserializeObject<List<T>>(contentBytes) ?? new List<T>()};
		}
		
		#region Synchronization routines
		public override byte[] SyncPullBytesArray()
		{
			using(ReadLock()) {
				return serializeObject(dataList);
			}
		}
		
		/// <summary>
		/// Adopts the sender's list and version id; passing false avoids calling the controller
		/// back, unless an open lock defers the report.
		/// </summary>
		public override void SyncPushBytesArray(byte[] binValue, Guid newVersioningId)
		{
			using(ReadLock()) {
				this.syncVersioningId = newVersioningId;
				dataList = deserializeObject<List<T>>(binValue);
            }

            handleValueChanged(false);
		}
		
		/// <summary>
		/// Does nothing; only used when no ConflictHandler is assigned.
		/// </summary>
		protected override void internalConflictHandler(object baseValue, object uncommitedValue)
		{
		}
		#endregion
		
		#region Serialization
		protected StorageList(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
		{
			var info    = Versioning.GetDeserializer(original_info, context, typeof(StorageList<T>));
			var rawData = (byte[]) info.GetValue("dataList", typeof(byte[]));
			
			dataList = (List<T>) SerializeUtils.FromByteArray(rawData);
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			using (ReadLock()) {
				// Base data (fieldName) is written first, then the list bytes under their own
				// type-keyed serializer.
				base.GetObjectData(original_info, context);
				var info     = Versioning.GetSerializer(original_info, context, typeof(StorageList<T>));
				var rawData  = SerializeUtils.ToByteArray(dataList);
				
				info.AddValue("dataList", rawData);
			}
		}
		#endregion
		
		#region IList implementation
		public IEnumerator<T> GetEnumerator()
		{
			return dataList.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		
		public void Add(T item)
		{
			dataList.Add(item);

			handleValueChanged();
		}
		
		public void Clear()
		{
			dataList.Clear();

			handleValueChanged();
		}

		public bool Contains(T item)
		{
			return dataList.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			dataList.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			// Reports a change even when the item was not found.
			var retValue = dataList.Remove(item);

			handleValueChanged();

			return retValue;
		}
		#endregion
		
		#region Region ICollection
		public int Count
		{
			get
			{
				return dataList.Count;
			}
		}
		
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		#endregion
		
		#region IList
		public int IndexOf(T item)
		{
			return dataList.IndexOf(item);
		}
		
		public void Insert(int index, T item)
		{
			// Index checks are List<T>'s own; an exception there happens before any change is
			// reported.
			dataList.Insert(index, item);

			handleValueChanged();
		}
		
		public void RemoveAt(int index)
		{
			dataList.RemoveAt(index);

			handleValueChanged();
		}
		
		public T this[int index]
		{
			get
			{
				return dataList[index];
			}
			set
			{
				dataList[index] = value;

				handleValueChanged();
			}
		}
		#endregion
		
		#region Equality Methods
		public bool Equals(StorageList<T> obj)
		{
			if(obj == null)
				return false;
			if(ReferenceEquals(this, obj))
				return true;
			// Compares element by element, in order, with SmartEquals.
			return StructureUtils.IsEnumerableEquals(obj.dataList, dataList, StructureUtils.SmartEquals);
		}
		
		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;
			if(ReferenceEquals(this, obj))
				return true;
			// Exact type match only.
			if(obj.GetType() != typeof(StorageList<T>))
				return false;
			return Equals((StorageList<T>)obj);
		}
		
		public override int GetHashCode()
		{
            // Constant hash keeps equal lists in the same bucket despite mutation.
            return 0;
		}
		#endregion
	}
}
