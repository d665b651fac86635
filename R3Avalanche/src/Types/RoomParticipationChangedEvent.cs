/*
 * Callback carrying the set of room names after participation changes.
 */
namespace R3.Avalanche.Types
{
    public delegate void RoomParticipationChangedEvent(Set<string> roomNames);
}
