/*
 * Groups a web app client behaviour with its DLL directory and app details, so the three can be
 * passed around together. The values are set once in the constructor and exposed read-only, with
 * no null checks.
 */
using R3.Avalanche.Plugin;

namespace R3.Avalanche.Plugin
{
    public class WebAppClientBehaviourData
    {
        IWebAppClientBehaviour webAppClientBehaviour;
        string dllDirectory;
        AppDetails appDetails;

        public WebAppClientBehaviourData(IWebAppClientBehaviour webAppClientBehaviour, string dllDirectory, AppDetails appDetails)
        {
            this.webAppClientBehaviour = webAppClientBehaviour;
            this.dllDirectory = dllDirectory;
            this.appDetails = appDetails;

        }

        public IWebAppClientBehaviour WebAppClientBehaviour
        {
            get
            {
                return this.webAppClientBehaviour;
            }
        }

        public string DllDirectory
        {
            get
            {
                return this.dllDirectory;
            }
        }

        public AppDetails AppDetails
        {
            get
            {
                return appDetails;
            }
        }
    }
}
