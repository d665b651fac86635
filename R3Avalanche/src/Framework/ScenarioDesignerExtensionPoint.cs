namespace R3.Avalanche.Framework
{
    /// <summary>
    /// The kind of scenario designer area that a design screen editor extension extends
    /// </summary>
    public enum ScenarioDesignerExtensionPoint
    {
        /// <summary>
        /// The settings tab area
        /// </summary>
        SettingsTab,

        /// <summary>
        /// The inject tab area
        /// </summary>
        InjectTab
    }
}
