namespace R3.Avalanche.SimTypes
{
    /// <summary>
    /// The kind of an element of a scenario
    /// </summary>
    public enum ScenarioElementKeyTypes : byte
    {
        /// <summary>
        /// Backed by byte, so there can be at most 256 values; None is zero and is the default.
        /// </summary>
        None,
        Invalid = None,
        Scenario,
        Location,
        Role,
        Robot,
        SimVar,
        RadioChannel,
        Region,
        Event,
        Script,
        ProcedureDocument,
        Condition,
        AssessGuide,
        AssessCriteria,
        WhiteboardImage
    }
}
