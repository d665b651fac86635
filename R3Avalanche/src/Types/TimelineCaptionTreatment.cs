/*
 * How a timeline caption is drawn: plain, crossed out, or faded.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineCaptionTreatment
    {
        Plain,

        CrossedOut,

        FadedOut,
    }
}
