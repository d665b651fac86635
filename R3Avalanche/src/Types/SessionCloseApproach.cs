/*
 * Ways a session can be closed, plus Unknown.
 */
namespace R3.Avalanche.Types
{
    public enum SessionCloseApproach
    {
        ForcedImmediate,

        InterruptWithResumeLater,

        CommenceFinalNotes,

        Unknown,
    }
}
