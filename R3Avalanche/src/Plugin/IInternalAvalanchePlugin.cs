using R3.Avalanche.Apps;

namespace R3.Avalanche.Plugin
{
    /// <summary>
    /// A built-in plugin class that belongs to a plugin group and exposes the web apps it supports
    /// </summary>
    public interface IInternalAvalanchePlugin : IBuiltinAvalanchePlugin
    {
        /// <summary>
        /// The location of a custom dll used by this plugin
        /// </summary>
        string CustomDllLocation { get; }

        /// <summary>
        /// The details of the web apps supported by this plugin
        /// </summary>
        AppDetails[] SupportedWebAppDetails { get; }

        /// <summary>
        /// The manager of restricted areas for this plugin
        /// </summary>
        RestrictedAreaManager RestrictedAreaManager { get; }

        /// <summary>
        /// Clears the disposed instances so that next-time the object will be rebuilt
        /// </summary>
        void ClearAllDisposedObject();
    }
}
