using System.Drawing;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// The entry class of a plugin: its details, the apps, servers, conditions and commands it
    /// supports, and the factories for their behaviours.
    /// </summary>
    public interface IAvalanchePlugin
    {
        string PluginId { get; }
        string PluginAuthor { get; }
        string PluginVersion { get; }
        Image PluginIcon { get; }

        void Startup();
        void Shutdown();

        AppDetails[] SupportedAppClients { get; }
        string[] SupportedAppServerIds { get; }
        AppConditionInfo[] SupportedAppConditions { get; }
        AppCommandInfo[] SupportedAppCommands { get; }

        /// <summary>
        /// Each create method returns null when the plugin does not supply the named app or server.
        /// </summary>
        IAppClientBehaviour CreateAppClient(string appName);
        IWebAppClientBehaviour CreateWebAppClient(string webAppName);
        IAppServerBehaviour CreateAppServer(string appServerId);
    }
}
