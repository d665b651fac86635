/*
 * Declares the two sides of a synced plugin value. IInternalSyncValue moves its content as byte
 * arrays that carry a Guid versioning id. IInternalSyncValueController attaches and detaches such
 * values by storage name and takes change notices by that name. Initialise hands each value its
 * field name and the controller it belongs to, so call it before the other sync members are used.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Plugin.Loader;

namespace R3.Avalanche.Plugin.Plugin
{
    /// <summary>
    /// The core object instance that is backed by a distributed shared object
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "This is the way it was generated")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Obvious what these do.")]
    public interface IInternalSyncValue : ILockProvider
    {
        event Action<string> OnUnhandledExceptionOccurred;

        void Initialise(string fieldName, IInternalSyncValueController internalPluginStorage);

        byte[] SyncPullBytesArray();

        /// <summary>
        /// The new Guid travels with the pushed bytes, and SyncVersioningId exposes a Guid for the
        /// value.
        /// </summary>
        void SyncPushBytesArray(byte[] binValue, Guid newVersioningId);

        /// <summary>
        /// Both sides of a conflict arrive as raw bytes: the base value and the working value.
        /// </summary>
        void SyncHandleConflict(byte[] baseValue, byte[] workingValue);

        Guid SyncVersioningId { get; }

        /// <summary>
        /// Old and new contents come as bytes, and isRemoteChange tells a change made elsewhere
        /// from a local one.
        /// </summary>
        void SyncHandleFieldValueChangedEvent(byte[] oldContentBytes, byte[] newContentBytes, bool isRemoteChange);

        void HandleObjectSubscribed();
    }

    /// <summary>
    /// A controller for internal plugin values that handles value changed events
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "This is the way it was generated")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Obvious what these do.")]
    public interface IInternalSyncValueController
    {
        void DetachPluginValue(string storageName);

        void AttachPluginValue(string storageName, IInternalSyncValue syncValue);

        void HandleValueChanged(string storageName);
    }
}
