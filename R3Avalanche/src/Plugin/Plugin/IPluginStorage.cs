using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace R3.Avalanche.Plugin.Plugin
{
    /// <summary>
    /// Named values that a plugin keeps and that the host synchronises: a list, a dictionary or a
    /// single object per name. Every caller asking for the same name shares one value.
    /// </summary>
    public interface IPluginStorage
    {
        IStorageList<T> GetStorageList<T>(string storageName);
        IStorageDictionary<TKey, TValue> GetStorageDictionary<TKey, TValue>(string storageName);
        IStorageObject<T> GetStorageObject<T>(string storageName);
    }

    /// <summary>
    /// Held while a storage value is read or changed; disposing it releases the lock and, after a
    /// change, raises the value's change notification.
    /// </summary>
    public interface IPluginStorageLock : IDisposable
    {
    }

    public interface ILockProvider
    {
        IPluginStorageLock Lock();
        IPluginStorageLock ReadLock();
    }

    /// <summary>
    /// Resolves a conflict between the last synchronised value and the uncommitted local one.
    /// </summary>
    public delegate void ConflictEventHandler<T>(T baseValue, T uncommitedValue);

    public delegate void OnValueChangedEventHandler<T>(T oldValue, T newValue, bool isRemoteChange);

    /// <summary>
    /// A storage value as a plugin sees it.
    /// </summary>
    public interface IPluginStorageValue<T> : ILockProvider, IDisposable
    {
        ConflictEventHandler<Object> ConflictHandler { get; set; }
        event OnValueChangedEventHandler<T> OnValueChanged;
    }

    public interface IStorageList<T> : IList<T>, IPluginStorageValue<IStorageList<T>>
    {
    }

    public interface IStorageDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IPluginStorageValue<IStorageDictionary<TKey, TValue>>
    {
    }

    public interface IStorageObject<T> : IPluginStorageValue<IStorageObject<T>>
    {
        T Value { get; set; }
    }

    /// <summary>
    /// A storage value as the host sees it: a plugin value backed by a synchronised shared object.
    /// </summary>
    public interface IInternalPluginStorageValue<T> : IPluginStorageValue<T>, IInternalSyncValue, ISerializable
    {
    }
}
