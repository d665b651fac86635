/*
 * Holds the unique id, conflict resolver and access protection for a shared object ahead of
 * subscription, as public fields set by the constructor and still writable afterwards.
 */
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    public class SynchronizationPreSubscriptionData
    {
        public string               SyncUniqueId;
        public ISharedObjectConflictResolver ConflictResolver;
        public SharedAccessProtection SharedAccessProtection;

        public SynchronizationPreSubscriptionData(string syncUniqueId, ISharedObjectConflictResolver conflictResolver, SharedAccessProtection sharedAccessProtection)
        {
            SyncUniqueId = syncUniqueId;
            ConflictResolver = conflictResolver;
            this.SharedAccessProtection = sharedAccessProtection;
        }
    }
}
