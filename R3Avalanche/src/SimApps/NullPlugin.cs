/*
 * Provides a plugin that does nothing. Its lookup properties and factory methods return null,
 * Startup and Shutdown are empty, and only the id constant, a fixed version string and an empty
 * error list hold values. Its one side effect is SetDependentServices, which stores the given
 * source in the static ScenarioInfo.Source.
 */
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Utils;

namespace R3.Avalanche.SimApps
{
    /// <summary>
    /// This plugin acts as a null-object plugin.
    /// It doesn't supply any of its own functionality, basically there just so that 
    /// calling code doesn't have to do null checks to use the object they get from LoadPlugin.
    /// </summary>
    public class NullPlugin : IBuiltinAvalanchePlugin, IAvalanchePlugin
    {
        public NullPlugin()
        {
        }
        public string PluginId
        {
            get { return PLUGIN_ID; }
        }
        /// <summary>
        /// PluginId returns this constant, so callers can compare an id with it without creating an
        /// instance.
        /// </summary>
        public const string PLUGIN_ID = "Null Plugin";
        public string PluginVersion
        {
            get { return "1.0.0"; }
        }
        public string PluginAuthor
        {
            get { return "Obnotix"; }
        }
        public Image PluginIcon
        {
            get { return null; }
        }
        public void Startup()
        {
        }
        public void Shutdown()
        {
        }
        /// <summary>
        /// Returns null rather than an empty array, so a caller that enumerates this property must
        /// check for null first.
        /// </summary>
        public string[] SupportedAppServerIds
        {
            get { return null; }
        }
        public IAppClientBehaviour CreateAppClient(string appName)
        {
            return null;
        }
        public IWebAppClientBehaviour CreateWebAppClient(string webAppName)
        {
            return null;
        }
        public IAppServerBehaviour CreateAppServer(string appServerId)
        {
            return null;
        }
        public AppConditionInfo[] SupportedAppConditions
        {
            get { return null; }
        }
        public AppCommandInfo[] SupportedAppCommands
        {
            get { return null; }
        }

        #region IBuiltinAvalanchePlugin Members

        public IAppServerManager CreateAppServer()
        {
            return null;
        }

        public string[] SupportedOSNames { get { return null; } }

        public AppDetails[] SupportedAppClients { get { return null; } }

        /// <summary>
        /// Each read builds a new empty list, so items a caller adds are not kept and later reads
        /// never see them.
        /// </summary>
        public IList<string> Errors { get { return new List<string>();} }

        public void SetDependentServices(IScenarioInfoSource scenarioInfoSource)
        {
            // Writes a static member, so the value is shared beyond this instance and each later
            // call replaces it.
            ScenarioInfo.Source = scenarioInfoSource;
        }

        #endregion
    }
}
