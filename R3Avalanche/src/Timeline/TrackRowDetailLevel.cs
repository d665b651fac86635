using R3.Avalanche.Types;

namespace R3.Avalanche.Timeline
{
    /// <summary>
    /// Track detail levels define how much detail an extension track (or the display timeline which holds all 
    /// the track extensions) is allowed to show. This is used for printing reports suitably
    /// detailed for the participants and/or other (*reportable*) groups of stakeholders.
    /// </summary>
    public enum TrackRowDetailLevel
    {
        /// <summary>
        /// At a low detail level, the track in view should avoid any cluttered timeline inject
        /// descriptions, humanly-legible display times, or any items that might be suitable only for operators
        /// </summary>
        Low,

        /// <summary>
        /// At a medium detail level, the track may show things that are useful for developers,
        /// but it should avoid non-public scope or classified information like opinion values.
        /// </summary>
        Medium,

        /// <summary>
        /// At a high detail level, the track displays everything that a facilitator would require to understand the flow of events
        /// in the exercise.
        /// </summary>
        High
    }
}
