using System.Collections.Generic;
using R3.Avalanche.Plugin.Utils;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// A plugin class that is part of a plugin group and is compiled with the Avalanche assembly
    /// </summary>
    public interface IBuiltinAvalanchePlugin : IAvalanchePlugin
    {
        /// <summary>
        /// Errors that occured while attempting to create the plugin instance
        /// </summary>
        IList<string> Errors { get; }

        /// <summary>
        /// Supplies the builtin plugin with access to any dependent services required, before the plugin is
        /// instantiated.
        /// </summary>
        /// <param name="scenarioInfoSource"></param>
        void SetDependentServices(IScenarioInfoSource scenarioInfoSource);
    }
}
