namespace R3.Avalanche.Client.Framework
{
    /// <summary>
    /// Limits shared by the scenario element editors.
    /// </summary>
    public static class ScenarioElementConstant
    {
        /// <summary>
        /// The most characters a details or observation text box takes.
        /// </summary>
        public const int MaxDetailsLength = 4000;
    }
}
