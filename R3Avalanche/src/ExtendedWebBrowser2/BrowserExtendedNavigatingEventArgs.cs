using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;

namespace ExtendedWebBrowser2
{
    /// <summary>
    /// A navigation, or a new window, that ExtendedWebBrowser is about to start. A handler may
    /// cancel it, or name another address to go to instead.
    /// </summary>
    public class BrowserExtendedNavigatingEventArgs : CancelEventArgs
    {
        public BrowserExtendedNavigatingEventArgs(Uri url, string frame, bool childFrame, UrlContext navigationContext)
        {
            Url = url;
            Frame = string.IsNullOrEmpty(frame) ? null : frame;
            ChildFrame = childFrame;
            NavigationContext = navigationContext;
            GetDataInfo = parseQuery(url);
            PostDataInfo = new Dictionary<string, string>();
        }

        public Uri Url { get; private set; }

        /// <summary>
        /// The target frame named by the link, or null for the window itself.
        /// </summary>
        public string Frame { get; private set; }

        /// <summary>
        /// True when the navigation loads a frame of the page rather than the page.
        /// </summary>
        public bool ChildFrame { get; private set; }

        public UrlContext NavigationContext { get; private set; }

        /// <summary>
        /// The fields of the address's query string.
        /// </summary>
        public Dictionary<string, string> GetDataInfo { get; private set; }

        /// <summary>
        /// The posted form fields.
        /// </summary>
        public Dictionary<string, string> PostDataInfo { get; internal set; }

        /// <summary>
        /// For a new window: the browser that is to show it.
        /// </summary>
        public object AutomationObject { get; set; }

        /// <summary>
        /// The address to go to instead, or null.
        /// </summary>
        public string ReplacementURL { get; private set; }

        /// <summary>
        /// Cancels this navigation and has the browser go to the given address instead.
        /// </summary>
        public void NavigateURLReplacement(string url)
        {
            ReplacementURL = url;
            Cancel = true;
        }

        private static Dictionary<string, string> parseQuery(Uri url)
        {
            if (url == null || !url.IsAbsoluteUri || string.IsNullOrEmpty(url.Query))
            {
                return new Dictionary<string, string>();
            }

            return ParseFields(url.Query);
        }

        /// <summary>
        /// The fields of url-encoded text: a query string or a posted form.
        /// </summary>
        internal static Dictionary<string, string> ParseFields(string text)
        {
            var result = new Dictionary<string, string>();
            var fields = HttpUtility.ParseQueryString(text);
            foreach (string key in fields.AllKeys)
            {
                if (key != null)
                {
                    result[key] = fields[key];
                }
            }
            return result;
        }
    }
}
