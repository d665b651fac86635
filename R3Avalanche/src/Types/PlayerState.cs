/*
 * Player lifecycle states, beginning at Uninitialized before any stop or play.
 */
namespace R3.Avalanche.Types
{
    public enum PlayerState
    {
        Uninitialized,
        Stop,
        Playing,
        Pause,
    }
}
