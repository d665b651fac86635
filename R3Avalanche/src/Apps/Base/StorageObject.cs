/*
 * Holds one value of type T under the base class's locks and change notification. Setting Value
 * replaces it and announces the change. The sync pull serialises the current value to bytes, and
 * the push replaces it from received bytes and adopts the new versioning id. For .NET
 * serialisation the value travels as a byte array under "dataObject" through the Versioning
 * serializer. Equality compares contents with SmartEquals.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps.Base
{
	/// <summary>
	/// A single synchronised value of plugin storage, kept like StorageList and StorageDictionary.
	/// </summary>
	[Serializable]
	public class StorageObject<T> : InternalPluginStorageValueBase<IStorageObject<T>>, IStorageObject<T>
	{
		T dataObject;

		public StorageObject()
		{
		}

		protected override IStorageObject<T> createNewInstance(byte[] contentBytes)
		{
			// The object initialiser may set the new instance's private field because the code is
			// inside the same class.
			return new StorageObject<T>() {dataObject = deserializeObject<T>(contentBytes)};
		}

		#region Synchronization routines
		public override byte[] SyncPullBytesArray()
		{
			using(ReadLock()) {
				// The bytes are a snapshot of the value taken while the read lock is held.
				return serializeObject(dataObject);
			}
		}

		public override void SyncPushBytesArray(byte[] binValue, Guid newVersioningId)
		{
			using(ReadLock()) {
				this.syncVersioningId = newVersioningId;
				dataObject = deserializeObject<T>(binValue);
			}

			// The change is announced only after the lock has been left.
			handleValueChanged(false);
		}

		protected override void internalConflictHandler(object baseValue, object uncommitedValue)
		{
		}
		#endregion

		#region Serialization
		protected StorageObject(SerializationInfo original_info, StreamingContext context) : base(original_info, context)
		{
			var info    = Versioning.GetDeserializer(original_info, context, typeof(StorageObject<T>));
			var rawData = (byte[]) info.GetValue("dataObject", typeof(byte[]));

			// This reverses GetObjectData: the stored bytes are turned back into an object and
			// cast to T.
			dataObject = (T) SerializeUtils.FromByteArray(rawData);
		}

		public override void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			using (ReadLock()) {
				base.GetObjectData(original_info, context);
				var info    = Versioning.GetSerializer(original_info, context, typeof(StorageObject<T>));
				var rawData = SerializeUtils.ToByteArray(dataObject);

				info.AddValue("dataObject", rawData);
			}
		}
		#endregion

		public T Value
		{
			get
			{
				return dataObject;
			}
			set
			{
				dataObject = value;

				// This call is what passes a new value on to storage and listeners; assigning
				// dataObject alone would change nothing outside this instance.
				handleValueChanged();
			}
		}

		#region Equality Methods
		public bool Equals(StorageObject<T> obj)
		{
			if(obj == null)
				return false;
			if(ReferenceEquals(this, obj))
				return true;
			return StructureUtils.SmartEquals(obj.dataObject, dataObject);
		}

		public override bool Equals(object obj)
		{
			if(obj == null)
				return false;
			if(ReferenceEquals(this, obj))
				return true;
			// The exact type check means that a subclass, or a StorageObject of another T, is
			// never equal to this one.
			if(obj.GetType() != typeof(StorageObject<T>))
				return false;
			return Equals((StorageObject<T>)obj);
		}

		public override int GetHashCode()
		{
			// A constant hash stays consistent with Equals, whose result depends on contents that
			// change whenever Value is set.
			return 0;
		}
		#endregion
	}
}
