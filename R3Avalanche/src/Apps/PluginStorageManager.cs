using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObjectSynchronization;
using R3.Avalanche.Apps.Base;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Apps
{
	/// <summary>
	/// The plugin storage of one sync id (a session's shared storage, or one app's local storage):
	/// each named value is kept as the bytes of its content, and a wrapper per name binds the
	/// plugin's typed value (StorageList, StorageDictionary, StorageObject), wherever its AppDomain,
	/// to those bytes. A change made through the value is stored here and raises OnValueChanged; a
	/// change that arrives from the synchronisation is pushed into the value.
	/// </summary>
	[SharingModeAttribute(SharingMode.ManualSharing)]
	public class PluginStorageManager : SponsoredMarshalByRefObject, IInternalPluginStorage, ISharedObject
	{
		[SharedField]
		private SharedDictionary<string, byte[]> storageValues = new SharedDictionary<string, byte[]>();

		private readonly Dictionary<string, SharedObjectWrapper> wrappers = new Dictionary<string, SharedObjectWrapper>();

		private readonly SemaphoreSlim storageLock = new SemaphoreSlim(1, 1);

		private readonly object sync = new object();

		public event Action OnValueChanged;

		#region IInternalPluginStorage

		public ISharedObjectWrapper GetStorageWrapper(string storageName, byte[] defaultBytesValue)
		{
			lock (sync)
			{
				SharedObjectWrapper wrapper;
				if (!wrappers.TryGetValue(storageName, out wrapper))
				{
					wrapper = new SharedObjectWrapper(this, storageName, defaultBytesValue);
					wrappers[storageName] = wrapper;
				}
				return wrapper;
			}
		}

		public IStorageList<T> GetStorageList<T>(string storageName)
		{
			return getStorageValue<StorageList<T>>(storageName);
		}

		public IStorageDictionary<TKey, TValue> GetStorageDictionary<TKey, TValue>(string storageName)
		{
			return getStorageValue<StorageDictionary<TKey, TValue>>(storageName);
		}

		public IStorageObject<T> GetStorageObject<T>(string storageName)
		{
			return getStorageValue<StorageObject<T>>(storageName);
		}

		/// <summary>
		/// The value of a name is made once, by the first caller in any AppDomain; later callers
		/// share it.
		/// </summary>
		private T getStorageValue<T>(string storageName) where T : IInternalSyncValue, new()
		{
			lock (sync)
			{
				ISharedObjectWrapper wrapper = GetStorageWrapper(storageName, SerializeUtils.ToByteArray(typeof(T)));
				if (!wrapper.IsInitialised)
				{
					T value = (T)Activator.CreateInstance((Type)SerializeUtils.FromByteArray(wrapper.TypeBytes));
					value.Initialise(storageName, wrapper);
				}
				return (T)wrapper.InternalSyncValue;
			}
		}

		public IPluginStorageLock Lock()
		{
			return new StorageLock(storageLock);
		}

		public IPluginStorageLock ReadLock()
		{
			return new StorageLock(storageLock);
		}

		#endregion

		/// <summary>
		/// The stored content of a name, or null when nothing is stored under it.
		/// </summary>
		public byte[] GetStoredBytes(string storageName)
		{
			lock (sync)
			{
				byte[] bytes;
				return storageValues.TryGetValue(storageName, out bytes) ? bytes : null;
			}
		}

		/// <summary>
		/// Set while the storage is shared through a repository; a change is then committed under
		/// its lock.
		/// </summary>
		public ISharingController SharingController { get; set; }

		private void storeValue(string storageName, byte[] contentBytes)
		{
			ISharingController controller = SharingController;
			using (controller != null ? controller.Lock() : null)
			{
				lock (sync)
				{
					storageValues[storageName] = contentBytes;
				}
			}

			if (OnValueChanged != null)
			{
				OnValueChanged();
			}
		}

		#region Synchronisation

		/// <summary>
		/// Takes the stored values that the synchronisation brings, and pushes each changed one
		/// into its value.
		/// </summary>
		public void HandleSyncFieldUpdated(Dictionary<string, object> latestStates)
		{
			object latest;
			if (!latestStates.TryGetValue("storageValues", out latest) || latest == null)
			{
				return;
			}

			var changed = new List<Tuple<SharedObjectWrapper, byte[], byte[]>>();
			lock (sync)
			{
				foreach (var pair in (Dictionary<string, byte[]>)latest)
				{
					byte[] old_bytes;
					storageValues.TryGetValue(pair.Key, out old_bytes);
					if (old_bytes != null && pair.Value != null && old_bytes.SequenceEqual(pair.Value))
					{
						continue;
					}

					storageValues[pair.Key] = pair.Value;
					SharedObjectWrapper wrapper;
					if (wrappers.TryGetValue(pair.Key, out wrapper))
					{
						changed.Add(Tuple.Create(wrapper, old_bytes, pair.Value));
					}
				}
			}

			foreach (var change in changed)
			{
				change.Item1.PushRemoteChange(change.Item2, change.Item3);
			}

			if (changed.Count > 0 && OnValueChanged != null)
			{
				OnValueChanged();
			}
		}

		/// <summary>
		/// The storage is no longer shared: every value is released.
		/// </summary>
		public void HandleSyncObjectUnsubscribed()
		{
			List<SharedObjectWrapper> all;
			lock (sync)
			{
				all = wrappers.Values.ToList();
			}

			foreach (var wrapper in all)
			{
				wrapper.Release();
			}
		}

		#endregion

		/// <summary>
		/// A value changed here and elsewhere at once: each changed value is handed the last shared
		/// content and the uncommitted one, and its conflict handler decides.
		/// </summary>
		public class ConflictResolver : ISharedObjectConflictResolver
		{
			public void ResolvesConflict(ISharedObject sharedObject, List<string> changeDescriptions, Dictionary<string, object> oldBaseState, Dictionary<string, object> uncommitedChanges)
			{
				var storage = (PluginStorageManager)sharedObject;
				object base_values;
				object working_values;
				if (!oldBaseState.TryGetValue("storageValues", out base_values) || !uncommitedChanges.TryGetValue("storageValues", out working_values))
				{
					return;
				}

				foreach (var working in (Dictionary<string, byte[]>)working_values)
				{
					byte[] base_bytes;
					((Dictionary<string, byte[]>)base_values).TryGetValue(working.Key, out base_bytes);

					SharedObjectWrapper wrapper;
					lock (storage.sync)
					{
						storage.wrappers.TryGetValue(working.Key, out wrapper);
					}
					if (wrapper != null && wrapper.InternalSyncValue != null)
					{
						wrapper.InternalSyncValue.SyncHandleConflict(base_bytes, working.Value);
					}
				}
			}
		}

		private class StorageLock : MarshalByRefObjectPersistent, IPluginStorageLock
		{
			private SemaphoreSlim semaphore;

			public StorageLock(SemaphoreSlim semaphore)
			{
				this.semaphore = semaphore;
				semaphore.Wait();
			}

			public void Dispose()
			{
				var held = Interlocked.Exchange(ref semaphore, null);
				if (held != null)
				{
					held.Release();
				}
			}
		}

		/// <summary>
		/// Binds the value of one name to the manager's stored bytes.
		/// </summary>
		private class SharedObjectWrapper : MarshalByRefObjectPersistent, ISharedObjectWrapper
		{
			private readonly PluginStorageManager manager;
			private readonly string storageName;
			private readonly byte[] typeBytes;
			private IInternalSyncValue syncValue;

			public SharedObjectWrapper(PluginStorageManager manager, string storageName, byte[] typeBytes)
			{
				this.manager = manager;
				this.storageName = storageName;
				this.typeBytes = typeBytes;
			}

			public event Action<ISharedObjectWrapper> OnValueChanged;

			public IInternalSyncValue InternalSyncValue
			{
				get { return syncValue; }
			}

			public byte[] TypeBytes
			{
				get { return typeBytes; }
			}

			public bool IsInitialised
			{
				get { return syncValue != null; }
			}

			/// <summary>
			/// The value takes the content stored so far.
			/// </summary>
			public void AttachPluginValue(string storageName, IInternalSyncValue syncValue)
			{
				this.syncValue = syncValue;

				byte[] stored = manager.GetStoredBytes(storageName);
				if (stored != null)
				{
					syncValue.SyncPushBytesArray(stored, Guid.NewGuid());
				}
			}

			public void DetachPluginValue(string storageName)
			{
				syncValue = null;
			}

			/// <summary>
			/// Called by the value after it changed: its content is stored, and its handlers are
			/// told of the change.
			/// </summary>
			public void HandleValueChanged(string storageName)
			{
				IInternalSyncValue value = syncValue;
				if (value == null)
				{
					return;
				}

				byte[] old_bytes = manager.GetStoredBytes(storageName);
				byte[] new_bytes = value.SyncPullBytesArray();
				manager.storeValue(storageName, new_bytes);

				value.SyncHandleFieldValueChangedEvent(old_bytes, new_bytes, false);
				if (OnValueChanged != null)
				{
					OnValueChanged(this);
				}
			}

			public void PushRemoteChange(byte[] oldBytes, byte[] newBytes)
			{
				IInternalSyncValue value = syncValue;
				if (value == null)
				{
					return;
				}

				value.SyncPushBytesArray(newBytes, Guid.NewGuid());
				value.SyncHandleFieldValueChangedEvent(oldBytes, newBytes, true);
				if (OnValueChanged != null)
				{
					OnValueChanged(this);
				}
			}

			public void Release()
			{
				IInternalSyncValue value = syncValue;
				if (value != null)
				{
					value.HandleObjectSubscribed();
				}
			}
		}
	}
}
