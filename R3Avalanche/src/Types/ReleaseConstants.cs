using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class ReleaseConstants
    {
        /// <summary>
        /// Fixed build constant in UTC; it is not read from configuration.
        /// </summary>
        public static readonly DateTime RELEASE_DATE = new DateTime(2018, 02, 23, 9, 0, 0, DateTimeKind.Utc);
        public static readonly ReleaseType RELEASE_TYPE = ReleaseType.Release;

        /// <summary>
        /// Configuration is read on every access, with no caching. A missing or empty value falls
        /// back to the built-in default.
        /// </summary>
        public static string SERVER_ACTIVATION_ADDRESS
        {
            get
            {
                const string serverActivationAddressKey = "ActivationServerAddress";

                // This address will be defined in a config file when we launch the server
                string activationAddress = ConfigUtils.GetConfig(serverActivationAddressKey, false);
                if (!String.IsNullOrEmpty(activationAddress))
                    return activationAddress;

                // Some sensible default if it's not defined
                return "https://www.obnotix.com/activate";
            }
        }

        public static string UPDATE_SERVER_URI
        {
            get
            {
                const string updateServerAddressKey = "UpdateServerAddress";

                string updateServerAddress = ConfigUtils.GetConfig(updateServerAddressKey, false);
                if (!String.IsNullOrEmpty(updateServerAddress))
                    return updateServerAddress;

                return "https://www.obnotix.com/su";
            }
        }

        public static string OBNOTIX_CLOUD_SERVICE_ADDRESS
        {
            get
            {
                // An attached debugger overrides configuration entirely.
                if (Devel.IsDebuggerAttached())
                    return "localhost";
                string name = ConfigUtils.GetConfig("CloudServiceLocation", false);
                return String.IsNullOrEmpty(name) ? "cloud.obnotix.com" : name;
            }
        }

        public static string OBNOTIX_WEB_NOT_FOUND_TITLE
        {
            get { return "Obnotix Management Console - Not found"; }
        }

        /// <summary>
        /// Every root ends with a slash because the pages below append relative paths. A configured
        /// CloudWebsiteLocation needs one too.
        /// </summary>
        public static string ORCHARD_ROOT_URL
        {
            get
            {
                const string attachedDomainName = "http://localhost:30320/";
                const string detachedDomainName = "http://cloud.obnotix.com/";

                if (Devel.IsDebuggerAttached())
                    return attachedDomainName;
                string name = ConfigUtils.GetConfig("CloudWebsiteLocation", false);
                return String.IsNullOrEmpty(name) ? detachedDomainName : name;
            }
        }

        /// <summary>
        /// This function exists because in development, the OrchardLocal subdirectory doesn't exist.
        /// This causes a bit of a headache as far as getting the URLs to work properly. Also, even in
        /// production, it's not guaranteed that Orchard will be installed within an attached subdirectory
        /// (the subdirectory argument exists for legacy reasons). This function is used exclusively for
        /// Windows forms URL linking.
        /// </summary>
        public static string ORCHARD_ROOT_WEB_URL
        {
            get
            {
                const string orchardLocalPath = "OrchardLocal/";
                // The subdirectory is appended only under the debugger; otherwise this equals
                // ORCHARD_ROOT_URL.
                if (Devel.IsDebuggerAttached())
                    return ORCHARD_ROOT_URL + orchardLocalPath;
                return ORCHARD_ROOT_URL;
            }
        }

        public static string WEB_STORE_LOCATION
        {
            get
            {
                string name = ConfigUtils.GetConfig("WebStoreLocation", false);
                // Falls back to the web root, so under a debugger the subdirectory is included.
                return String.IsNullOrEmpty(name) ? ORCHARD_ROOT_WEB_URL : name;
            }
        }

        /// <summary>
        /// For example, with no configuration and no debugger, these are the detached root followed
        /// by "signup" or "thanks".
        /// </summary>
        public static string CLOUD_SIGN_UP_PAGE { get { return ORCHARD_ROOT_WEB_URL + "signup"; } }
        public static string CLOUD_SIGN_UP_COMPLETION_PAGE {  get { return ORCHARD_ROOT_WEB_URL + "thanks"; } }
    }
}
