using System.Collections.Generic;
using System.Windows.Forms;

namespace R3.Avalanche.Plugin.Plugin
{
    /// <summary>
    /// The base of a control that a plugin supplies to draw a page of a domain mapped to a user
    /// control. The browser shows it in a floating window over the page.
    /// </summary>
    public class WebPageControlBase : UserControl
    {
        /// <summary>
        /// The browser that shows this control.
        /// </summary>
        public IWebAppClientCapabilities WebAppClientCapabilities { get; set; }

        protected IWebAppClientBehaviour WebAppClientBehaviour { get; private set; }
        protected Dictionary<string, string> GetData { get; private set; }
        protected Dictionary<string, string> PostData { get; private set; }

        /// <summary>
        /// Called once the control is created for a request, with the request's get and post data.
        /// </summary>
        public virtual void Initialise(IWebAppClientBehaviour webAppClientBehaviour, Dictionary<string, string> getData, Dictionary<string, string> postData)
        {
            WebAppClientBehaviour = webAppClientBehaviour;
            GetData = getData;
            PostData = postData;
        }
    }
}
