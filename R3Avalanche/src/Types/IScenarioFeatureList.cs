namespace R3.Avalanche.Types
{
    // T can be any type that supports the scenario feature interface. This could be regular ScenarioFeature instances too

    public interface IScenarioFeatureList<T> : IAwareList<T> where T : IScenarioFeature
    {
        string[] GetFeatureIds();

        string[] GetFeatureDescriptions();

        /// <summary>
        /// Lookup by the string Id, not by the feature's Guid.
        /// </summary>
        T GetFeatureByID(string id);
    }
}
