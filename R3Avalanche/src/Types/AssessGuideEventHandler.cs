namespace R3.Avalanche.Types
{
    /// <summary>
    /// Handler for changes to the criteria of an assessment guide
    /// </summary>
    public delegate void AssessGuideEventHandler(object sender, AssessGuideEventArgs args);

    /// <summary>
    /// The kind of change made to an assessment guide criterion
    /// </summary>
    public enum AssessGuideEventType
    {
        /// <summary>
        /// Rule in AssessGuideEventArgs applies only to added and modified criteria.
        /// </summary>
        CriterionAdded,
        CriterionModified,
        CriterionDeleted
    }
}
