/*
 * Declares two WCF contracts for room management: a listener that can be pinged one way, and a
 * duplex service that receives notices of rooms closing and of relay usage per room.
 */
using System.ServiceModel;
using R3.Avalanche.Cloud.RelayEngine;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IRoomManagementServiceListener : IReconnectibleClient
    {
        [OperationContract(IsOneWay = true)]
        void Ping();
    }

    /// <summary>
    /// The callback contract is IReconnectibleClient, which the listener interface extends, so a
    /// listener instance fits as that callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
    public interface IRoomManagementServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
    {
        [OperationContract]
        void NotifyRoomClosing(Set<string> closingRooms);

        [OperationContract]
        void NotifyRoomRelayUsage(string roomName, int numberOfHosts, RelayServiceUsage relayServiceUsage, bool connectToEveryone);
    }
}
