namespace R3.Avalanche.Types
{
    /// <summary>
    /// A timeline item that can still be edited while a session is reviewed.
    /// </summary>
    public interface IEditableTimelineItemDuringReview
    {
    }
}
