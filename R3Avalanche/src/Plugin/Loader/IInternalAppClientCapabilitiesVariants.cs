namespace R3.Avalanche.Plugin.Loader
{
    /// <summary>
    /// The host's capabilities for a windowed app, as the hosting proxies unwrap them.
    /// </summary>
    public interface IInternalWindowedAppClientCapabilities : IInternalAppClientCapabilities, IWindowedAppClientCapabilities
    {
    }

    /// <summary>
    /// The browser's capabilities for a web app, as the hosting proxies unwrap them.
    /// </summary>
    public interface IInternalWebAppClientCapabilities : IInternalAppClientCapabilities, IWebAppClientCapabilities
    {
    }
}
