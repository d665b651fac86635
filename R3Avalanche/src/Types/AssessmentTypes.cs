namespace R3.Avalanche.Types
{
    /// <summary>
    /// The kind of entity that can be assessed
    /// </summary>
    public enum AssessableEntityType
    {
        /// <summary>
        /// Unknown is zero and so is the value of an unset AssessableEntityType.
        /// </summary>
        Unknown,
        EntireGroup,
        PersonInRole,
        AnyPersonInRole
    }

    /// <summary>
    /// Handler for changes to an assessment task
    /// </summary>
    public delegate void AssessmentTaskEventHandler(string executorId, AssessmentTaskEventArgs args);

    /// <summary>
    /// The kind of change made to an assessment task
    /// </summary>
    public enum AssessmentTaskEventType
    {
        /// <summary>
        /// Values are positional, so add new kinds at the end.
        /// </summary>
        CompletionChanged,
        StateChanged
    }

    /// <summary>
    /// The rule by which an assessment is made automatically
    /// </summary>
    public enum AutoAssessRuleType
    {
        MinimumRatingReached,
        LabelTalliesReached,
        RatingAndCategoriesReached
    }
}
