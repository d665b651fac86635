namespace R3.Avalanche.Types
{
    /// <summary>
    /// UnspecifiedError is 0, so an unset code reads as unspecified rather than as a concrete
    /// cause.
    /// </summary>
    public enum ScenarioServiceErrorCode
    {
        UnspecifiedError,

        /// <summary>
        /// The requested scenario is being edited by someone else and can not be fetched.
        /// </summary>
        ScenarioBeingEdited,

        /// <summary>
        /// Specified user is not allowed to edit the scenario under the current conditions.
        /// </summary>
        EditingNotPermitted,

        ScenarioDataMissing,
    }
}
