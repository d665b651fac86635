using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin.Utils;
using R3.Avalanche.Updates;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// A grouping of Avalanche plugins that are distributed and installed together. Note that
    /// this is also a built-in plugin, since all plugin groups are compiled with the Avalanche assembly
    /// </summary>
    public interface IPluginGroup : IBuiltinAvalanchePlugin, ISystemFeatureProvider
    {
        /// <summary>
        /// The individual plugin classes that are part of this group
        /// </summary>
        List<IInternalAvalanchePlugin> PluginClasses { get; }

        /// <summary>
        /// Returns the <see cref="AppDetails"/> that belongs to the specified appName or null
        /// if the appName does not belong to this plugin group
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        AppDetails GetAppDetailsFor(string appName);

        /// <summary>
        /// Clears the disposed instances so that next-time the object will be rebuilt
        /// </summary>
        void ClearAllDisposedObject();
    }
}
