/*
 * WCF callback contract the master repository uses to push serialized updates one-way, without
 * waiting for a reply.
 */
using System.ServiceModel;
using R3.Avalanche.Types;

namespace ObjectSynchronization
{
    [ServiceContract]
    public interface ISharedObjectLocalRepositoryWCF : IReconnectibleClient
    {
        [OperationContract(IsOneWay = true)]
        void HandlePushUpdates(byte[] updateBin);
    }
}
