/*
 * Edits a timeline request can ask for, from adding and moving items to changing durations, plus
 * ContextMenu.
 */
namespace R3.Avalanche.Types
{
    public enum TimelineRequestType
    {
        AddNewItem,

        InsertNewItem,

        CombineItem,

        DeleteItems,

        MoveItem,

        ReorderItem,

        ModifyItemTimeSlotDuration,

        SlideItems,

        ModifyDuration,

        ModifyItems,

        MoveAutoGenItem,

        ContextMenu,
    }
}
