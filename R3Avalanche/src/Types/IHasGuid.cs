/*
 * Declares a read-only Guid for objects that are identified by one.
 */
using System;
namespace R3.Avalanche.Types
{
    public interface IHasGuid
    {
        Guid Guid { get; }
    }
}
