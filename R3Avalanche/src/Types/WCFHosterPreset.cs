using System.ServiceModel;

namespace R3.Avalanche.Types
{
    public enum WCFHosterPreset
    {
        /// <summary>
        /// HttpsBased is 0 and the default preset for an unset field.
        /// </summary>
        HttpsBased,

        HttpBased,

        TcpBased,

        SoapHttpBased,

        SoapHttpsBased,

        NetPiped,

        BasicHttp,

        BasicHttps,

        BasicHttpStreaming,

        BasicHttpsStreaming,

        // The names the runtime configuration gives a client's presets.
        Client = HttpBased,
        ClientSecure = HttpsBased,

        // The names the launcher gives the plain and secure HTTP presets; it asks ServerLocation.svc
        // for a server alias with None as well as with HTTP.
        HTTP = HttpBased,
        HTTPS = HttpsBased,
        None = HttpBased
    }
}
