/*
 * Kinds of timeline change, from duration changes and wholesale replacement to single-item edits.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineChangeType
    {
        DurationChanged,

        AllItemsReplaced,

        ItemAdded,

        ItemRemoved,

        ItemContentsModified,

        ItemMoved,

        ItemModified
    }
}
