/*
 * Keys naming a room's custom data entries about a relay service.
 */
namespace R3.Avalanche.Types
{
    public enum RoomCustomDataKey
    {
        RequireRelayService,
        RelayServiceId,
    }
}
