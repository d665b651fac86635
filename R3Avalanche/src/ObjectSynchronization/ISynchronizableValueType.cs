/*
 * Contract for values that define their own equality for synchronization.
 */
namespace ObjectSynchronization
{
    public interface ISynchronizableValueType
    {
        bool SyncEquals(ISynchronizableValueType value);
    }
}
