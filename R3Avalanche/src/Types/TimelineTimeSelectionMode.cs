/*
 * Timeline time selection: off, a current time, or a range.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineTimeSelectionMode
    {
        Disabled,

        CurrentTimeSelection,

        TimeRangeSelection,
    }
}
