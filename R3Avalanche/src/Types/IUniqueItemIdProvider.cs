/*
 * Hands out Guid item ids and checks whether a chosen id is free.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IUniqueItemIdProvider
    {
        Guid GetAvailableUniqueItemId();
        bool IsUniqueItemIdAvailable(Guid desiredItemId);
    }
}
