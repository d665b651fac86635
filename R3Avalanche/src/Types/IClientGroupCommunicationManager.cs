/*
 * A client-side manager for group communication in named rooms. SetRequiredServices supplies the
 * client system and the cloud capability, user details and room management services. Rooms are
 * joined with a handler, an involvement and a relay flag, then updated, left, and broadcast to
 * with a data-type byte and payload. Peer messages in a room are routed by matter id to handlers
 * set and cleared for each room and matter pair, and are sent to a single receiver login. It also
 * resets state, takes a server name, reports subscribed rooms and participants, and reacts to
 * server disconnection.
 */
using System.Collections.Generic;
using R3.Avalanche.Client;

namespace R3.Avalanche.Types
{
    public interface IClientGroupCommunicationManager : IRoomManagementServiceListener, IReconnectibleClient
    {
        event RoomParticipationChangedEvent OnRoomParticipationChangedEvent;

        void Shutdown();

        string MyLogin { get; }
        IGroupCommunicationPeerService PeerService { get; }
        void SetRequiredServices(IClientSystem clientSystem, ICloudCapabilityServiceWCF cloudCapabilityService, IUserDetailsSource userService, IRoomManagementServiceWCF roomManagementService);
        Dictionary<string, RoomInvolvement> GetParticipants(string roomName);
        void JoinGroup(string roomName, IncomingGroupCommunicationHandler handler, RoomInvolvement roomInvolvement, bool requireRelayService);

        void UpdateInvolvement(string roomName, RoomInvolvement roomInvolvement);

        void LeaveGroup(string roomName);

        void BroadcastToGroup(string roomName, byte dataType, byte[] data);
        void BroadcastToGroup(string roomName, byte dataType, byte[] data, bool needToBeReliable);
        /// <summary>
        /// Overloads taking an IEnumerable of room names send one payload to several rooms in a
        /// single call.
        /// </summary>
        void BroadcastToGroup(IEnumerable<string> roomNames, byte dataType, byte[] data);
        void BroadcastToGroup(IEnumerable<string> roomNames, byte dataType, byte[] data, bool needToBeReliable);

        void SetPeerEventHandler(string roomName, string matterId, IncomingPeerCommunicationHandler handler);
        void ClearPeerEventHandler(string roomName, string matterId);

        void SendPeerDataTo(string roomName, string matterId, string receiverLogin, byte dataType, byte[] data);
        void SendPeerDataTo(string roomName, string matterId, string receiverLogin, byte dataType, byte[] data, bool needToBeRealiable);

        void ResetState();

        void SetServerName(string serverName);

        Dictionary<string, RoomInvolvement> GetSubscribedRooms();

        void HandleServerDisconnection();
    }
}
