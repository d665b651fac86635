using System;
using R3.Avalanche.Plugin.Loader;

namespace R3.Avalanche.Plugin.Plugin
{
    /// <summary>
    /// Our internal, non exported access to plugin storage
    /// </summary>
    public interface IInternalPluginStorage : IPluginStorage, ILockProvider
    {
        /// <summary>
        /// Event raised when any part of the storage has been changed
        /// </summary>
        event Action OnValueChanged;

        /// <summary>
        /// Returns a storage wrapper object that will match the surrogate id
        /// </summary>
        ISharedObjectWrapper GetStorageWrapper(string storageName, byte[] defaultBytesValue);
    }
}
