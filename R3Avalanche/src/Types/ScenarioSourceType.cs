namespace R3.Avalanche.Types
{
    /// <summary>
    /// User is 0, so an unset source type reads as a file source.
    /// </summary>
    public enum ScenarioSourceType
    {
        /// <summary>
        /// The source of this instance is a specified file.
        /// </summary>
        User,

        /// <summary>
        /// The source of this instance is a scenario database.
        /// </summary>
        Store,

        /// <summary>
        /// The source of this instance was not recorded.
        /// </summary>
        Unknown
    }
}
