/*
 * Whether a timeline item's contents or its time changed.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineItemChangeType
    {
        ContentsChanged,

        TimeChanged,
    }
}
