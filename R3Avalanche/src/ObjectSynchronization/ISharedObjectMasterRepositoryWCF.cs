/*
 * WCF service contract for a central repository of synchronized objects, with the local repository
 * contract as its duplex callback for pushed updates. Callers identify themselves by a manager id,
 * register objects or subscribe to them by sync id singly or in batches, and unsubscribe from one
 * object or all of them. They can also commit diff updates and get back a list of conflicts, or
 * fetch the latest state for a set of ids.
 */
using R3.Avalanche.Types;
using System.Collections.Generic;
using System.ServiceModel;

namespace ObjectSynchronization
{
    [ServiceContract(CallbackContract = typeof(ISharedObjectLocalRepositoryWCF))]
    public interface ISharedObjectMasterRepositoryWCF : IReconnectibleService, IPingableService
    {
        [OperationContract]
        bool HasSyncUniqueId(string syncUniqueId);

        [OperationContract]
        string RegisterSyncObject(string desiredSyncId, string managerUniqueId, InternalSynchronizationObject internalSyncObject);

        [OperationContract]
        InternalSynchronizationObject SubscribeToSyncObject(string managerUniqueId, string syncUniqueId);

        [OperationContract]
        Dictionary<string, InternalSynchronizationObject> SubscribeToSyncObjects(string managerUniqueId, string[] syncIds);

        [OperationContract]
        void UnsubscribeToSyncObject(string managerUniqueId, string syncUniqueId);

        [OperationContract]
        void UnsubscribeAllSyncObject(string managerUniqueId);
        
        [OperationContract]
        List<SynchronizationCommitConflict> Commit(string managerUniqueId, List<SynchronizationDiffUpdate> commitUpdates);
        
        [OperationContract]
        List<InternalSynchronizationObject> GetLatestState(Set<string> pendingGuidUpdates);
    }
}
