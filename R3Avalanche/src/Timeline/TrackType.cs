namespace R3.Avalanche.Timeline
{
    /// <summary>
    /// Allow hints to the display timeline about how much to be displayed at a time on this track
    /// </summary>
    public enum TrackType
    {
        /// <summary>
        /// The default value for all new extensions
        /// </summary>
        ItemsOnly,

        /// <summary>
        /// Designates this track as a special track with a custom rendering implementation
        /// </summary>
        SpecialItems,

        /// <summary>
        /// This track will hold both items and an assessment operational view
        /// </summary>
        ItemsAndAssessment,

        /// <summary>
        /// This track will hold only an assessment (custom rendering) operational view
        /// </summary>
        AssessmentOnly,

        /// <summary>
        /// This track is a special kind of track that is handled outside of the framework, uses
        /// customized rendering logic, and is used to separate tracks.
        /// </summary>
        SeparatorTrack,
    }
}
