namespace R3.Avalanche.Types
{
    /// <summary>
    /// An editor for a Scenario
    /// </summary>
    public interface IScenarioEditor : IScenarioElementGuiEditor
    {
        /// <summary>
        /// new hides the base Item; code holding the base interface type sees the base property,
        /// not this one.
        /// </summary>
        new Scenario Item { get; set; }
    }
}
