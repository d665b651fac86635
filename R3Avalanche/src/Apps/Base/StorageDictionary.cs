/*
 * Dictionary-backed storage value: every mutating member changes the inner dictionary and then
 * calls handleValueChanged, while reads go straight to it without locking. The controller pulls
 * and pushes the whole dictionary as one serialized byte array, and createNewInstance builds
 * detached copies from such bytes for the base class to compare.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps.Base {
	[Serializable]
	public class StorageDictionary<T1, T2> : InternalPluginStorageValueBase<IStorageDictionary<T1, T2>>, IStorageDictionary<T1, T2> {
		private Dictionary<T1, T2> dataDictionary = new Dictionary<T1 , T2>();
		
		public StorageDictionary() {}
		
		protected override IStorageDictionary<T1, T2> createNewInstance( byte[] contentBytes ) {
			// Null bytes make an empty dictionary, so compared snapshots are never null.
			return new StorageDictionary<T1, T2>{dataDictionary = deserializeObject<Dictionary<T1, T2>>(contentBytes) ?? new Dictionary<T1, T2>()};
		}
		
		#region Synchronization routines
		public override byte[] SyncPullBytesArray() {
			// ReadLock still blocks other locked sections during serialization, but its release
			// sends no change report.
			using(ReadLock()) {
				return serializeObject(dataDictionary);
			}
		}

		/// <summary>
		/// Takes the sender's bytes and version id; passing false keeps the controller from being
		/// called back, unless a lock is open and the report is deferred.
		/// </summary>
		public override void SyncPushBytesArray(byte[] binValue, Guid newVersioningId) {
			using(ReadLock()) {
				this.syncVersioningId = newVersioningId;
				dataDictionary = deserializeObject<Dictionary<T1, T2>>(binValue);
            }
            handleValueChanged(false);
		}
		
		/// <summary>
		/// Used by SyncHandleConflict only when no ConflictHandler is set; it does nothing.
		/// </summary>
		protected override void internalConflictHandler(object baseValue, object uncommitedValue) {
		}
		#endregion
		
		#region Serialization

		/// <summary>
		/// The base constructor restores fieldName; this one adds the dictionary from its own byte
		/// entry.
		/// </summary>
		protected StorageDictionary( SerializationInfo original_info , StreamingContext context ) : base(original_info, context) {
			var info    = Versioning.GetDeserializer(original_info, context, typeof(StorageDictionary<T1, T2>));
			var rawData = (byte[]) info.GetValue("dataDictionary", typeof(byte[]));
			
			dataDictionary = (Dictionary<T1, T2>) SerializeUtils.FromByteArray(rawData);
		}

		public override void GetObjectData( SerializationInfo original_info , StreamingContext context ) {
			using (ReadLock()) {
				base.GetObjectData(original_info, context);
				
				var info     = Versioning.GetSerializer(original_info, context, typeof(StorageDictionary<T1, T2>));
				var rawData  = SerializeUtils.ToByteArray(dataDictionary);
				
				info.AddValue("dataDictionary", rawData);
			}
		}
		#endregion
		
		#region IDictionary implementation
		public IEnumerator<KeyValuePair<T1, T2>> GetEnumerator() {
			return dataDictionary.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public void Add( KeyValuePair<T1, T2> item ) {
			// Add(key, value) already reports a change, so this path reports twice.
			Add(item.Key, item.Value);

			handleValueChanged();
		}

		public void Clear() {
			dataDictionary.Clear();

			handleValueChanged();
		}

		public bool Contains( KeyValuePair<T1, T2> item ) {
			// Matches on the key only: {a:1} contains (a, 2).
			return ContainsKey(item.Key);
		}

		public void CopyTo( KeyValuePair<T1, T2>[] array , int arrayIndex ) {
			var localIndex = arrayIndex;

			StructureUtils.Foreach(dataDictionary, pair=> {
				array[localIndex++] = pair;
			});
		}

		public bool Remove( KeyValuePair<T1, T2> item ) {
			// Like Remove(key), it reports a change even when nothing was removed.
			var retValue = Remove(item.Key);

			handleValueChanged();

			return retValue;
		}
		#endregion
		
		#region Region ICollection
		public int Count {
			get {
				return dataDictionary.Count;
			}
		}
		
		public bool IsReadOnly {
			get {
				return false;
			}
		}
		#endregion

		#region IDictionary

		public bool ContainsKey(T1 key) {
		    return dataDictionary.ContainsKey(key);
		}

		public void Add(T1 key, T2 value) {
			dataDictionary.Add(key, value);

			handleValueChanged();
		}

		public bool Remove(T1 key) {
		    bool retValue = dataDictionary.Remove(key);

			handleValueChanged();

		    return retValue;
		}

		public bool TryGetValue(T1 key, out T2 value) {
		    bool retValue = dataDictionary.TryGetValue(key, out value);

		    return retValue;
		}
		
		public T2 this[T1 key]
		{
			get {
				return dataDictionary[key];
			}
			set {
				dataDictionary[key] = value;

				handleValueChanged();
			}
		}

		/// <summary>
		/// Keys and Values are live views of the current inner dictionary; after SyncPushBytesArray
		/// replaces it, views taken earlier still show the old one.
		/// </summary>
		public ICollection<T1> Keys {
			get {
				return dataDictionary.Keys;
			}
		}

		public ICollection<T2> Values {
			get {
				return dataDictionary.Values;
			}
		}
		#endregion

		#region Equality Methods
		public bool Equals( StorageDictionary<T1, T2> obj ) {
			if( obj == null ) {
				return false;
			}
			if( ReferenceEquals(this, obj) ) {
				return true;
			}
			return StructureUtils.IsDictionaryEquals(obj.dataDictionary, dataDictionary, StructureUtils.SmartEquals);
		}
		
		public override bool Equals( object obj ) {
			if( obj == null ) {
				return false;
			}
			if( ReferenceEquals(this, obj) ) {
				return true;
			}
			// Exact type match, so a subclass instance is never equal.
			if( obj.GetType() != typeof(StorageDictionary<T1, T2>) ) {
				return false;
			}
			return Equals((StorageDictionary<T1, T2>) obj);
		}
		
		public override int GetHashCode() {
            // Constant, so equal dictionaries always share a hash even as their contents change.
            return 0;
		}
		#endregion
	}
}
