/*
 * Declares an abstract base for the scenario playback extension interface. It leaves both methods
 * and the property abstract, so every subclass must supply all three itself.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Extensibility.Controllers
{
    public abstract class ScenarioPlaybackExtensionBase : IScenarioPlaybackExtension
    {
        #region Implementation of IScenarioPlaybackExtension

        public abstract Types.ScenarioDetails PreprocessScenario(Types.ScenarioDetails scenarioDetails);
        public abstract List<Tuple<string, string>> GetIntroductoryTopics(Types.ScenarioDetails scenarioDetails, bool reportingMode);
        public abstract bool ReplacesAimObjectiveAndScope { get; }

        #endregion
    }
}
