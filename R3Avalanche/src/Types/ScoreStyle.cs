namespace R3.Avalanche.Types
{
    /// <summary>
    /// Label and Points are separate values; LabelAndPoints is a third plain value, not their
    /// combination as flags.
    /// </summary>
    public enum ScoreStyle
    {
        /// <summary>
        /// None of the data items are to be displayed, therefore scores are not even to be tracked for this phase.
        /// </summary>
        None,

        /// <summary>
        /// Scores are displayed by their labels only.
        /// </summary>
        Label,

        /// <summary>
        /// Scores are displayed by their points values only.
        /// </summary>
        Points,

        /// <summary>
        /// Scores are displayed by their labels and points values.
        /// </summary>
        LabelAndPoints
    }
}
