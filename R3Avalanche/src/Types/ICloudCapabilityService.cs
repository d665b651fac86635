/*
 * Declares the WCF contracts for the cloud capability service. A one-way callback listener
 * receives relay packets and management-change notices. The duplex service contract is what
 * clients call to send packets, read management locations and registered agents, and create or
 * reconfigure relay services. An internal interface adds server-side members on top of it.
 */
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.Addon.CloudObjects;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Core;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface ICloudCapabilityServiceListener : IReconnectibleClient
    {
        /// <summary>
        /// IsOneWay makes the service send these callbacks without waiting for a reply, so they
        /// return void and an error in the client does not come back to the sender as a fault.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HandleCloudManagementDetailsChanged();

        [OperationContract(IsOneWay = true)]
        void HandleIncomingPeerData(UploadDataRelayPacket packet);

        [OperationContract(IsOneWay = true)]
        void HandleIncomingGroupData(UploadDataRelayPacket packet);
    }

    [ServiceContract(CallbackContract = typeof(IReconnectibleClient))]
    public interface ICloudCapabilityServiceWCF : IAvalancheDuplexServiceWcf, IReconnectibleService, IPingableService
    {
        [OperationContract]
        void SendPacket(string senderLogin, UploadDataRelayPacket packet);

        /// <summary>
        /// Marking the getter with OperationContract turns the property into a service operation,
        /// so each read is a call to the service.
        /// </summary>
        List<IPEndPoint> CloudManagementLocations { [OperationContract] get; }

        List<ServerAgentInfo> RegisteredAgents { [OperationContract] get; }

        /// <summary>
        /// ChangeRelayServiceSettings below takes a relay service id together with the same three
        /// settings that this method takes.
        /// </summary>
        [OperationContract]
        string CreateRelayService(string description, int numberOfHosts, RelayServiceUsage relayUsage, bool connectToEveryone);

        [OperationContract]
        void ChangeRelayServiceSettings(string relayServiceId, int numberOfHosts, RelayServiceUsage relayUsage, bool connectToEveryone);
    }

    public interface ICloudCapabilityService : IAvalancheServiceInternal, IAvailabilityTestable, ICloudCapabilityServiceWCFDuplex, ICloudCapabilityServiceWCF
    {
        TcpFuzzyTransferServer TcpFuzzyTransferServer { get; set; }

        CloudObjectInfo<IActiveSessionWCF, IActiveSessionListener> CreateActiveSessionNodeForSession(SessionDetails sessionDetails, SessionCreationType creationType);

        ICloudManagement CloudManagement { get; }

        TransferServer TransferServer { get; set; }
    }
}
