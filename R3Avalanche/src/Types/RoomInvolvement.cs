/*
 * Whether a room member speaks, listens, or does both.
 */
namespace R3.Avalanche.Types
{
    public enum RoomInvolvement
    {
        SpeakOnly,
        ListenOnly,
        SpeakAndListen,
    }
}
