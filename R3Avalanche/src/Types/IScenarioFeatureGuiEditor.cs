namespace R3.Avalanche.Types
{
    /// <summary>
    /// An editor for a Scenario Feature
    /// </summary>
    public interface IScenarioFeatureGuiEditor : IScenarioElementGuiEditor
    {
        /// <summary>
        /// new hides the base Item; code holding the base interface type sees the base property.
        /// </summary>
        new IScenarioFeature Item { get; set; }
    }
}
