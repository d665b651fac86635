
/*
 * Declares a peer that takes peer and group relay packets, clears its relay cache, and tries to
 * activate a relay service by id.
 */
namespace R3.Avalanche.Types
{
    public interface IGroupCommunicationPeerService
    {
        void HandleIncomingPeerData(UploadDataRelayPacket packet);
        void HandleIncomingGroupData(UploadDataRelayPacket packet);
        void ClearAllRelayCache();
        void AttemptToActivateRelayService(string relayServiceId);
    }
}
