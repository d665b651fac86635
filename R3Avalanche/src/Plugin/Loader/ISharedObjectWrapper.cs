/*
 * Declares a wrapper around a shared value. It is itself an IInternalSyncValueController, exposes
 * the IInternalSyncValue it wraps along with that value's raw bytes and initialised flag, and
 * raises OnValueChanged with itself as the argument.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.Loader
{
    /// <summary>
    /// The core object instance that is backed by a distributed shared object
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1200:UsingDirectivesMustBePlacedWithinNamespace", Justification = "This is the way it was generated")]
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Obvious what these do.")]
    public interface ISharedObjectWrapper : IInternalSyncValueController
    {
        IInternalSyncValue InternalSyncValue { get; }

        byte[] TypeBytes { get; }

        bool IsInitialised { get; }

        event Action<ISharedObjectWrapper> OnValueChanged;
    }
}
