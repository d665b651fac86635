namespace R3.Avalanche.Types
{
    /// <summary>
    /// Backed by byte, so member values must stay within 0 to 255.
    /// </summary>
    public enum ScenarioType : byte
    {
        /// <summary>
        /// The scenario will be played in real time for all participants at once.
        /// </summary>
        RealTimeFunctionalExercise,

        /// <summary>
        /// The scenario will be played autonomously by individual participants at different times.
        /// </summary>
        GuidedFunctionalExercise,

        TabletopExercise,
    }
}
