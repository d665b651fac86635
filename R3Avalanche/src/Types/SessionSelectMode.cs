/*
 * Whether a session is chosen for assessing or for debriefing.
 */
namespace R3.Avalanche.Types
{
    public enum SessionSelectMode
    {
        SelectForAssess,

        SelectForDebrief
    }
}
