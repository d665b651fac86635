/*
 * Describes two kinds of event data for the launcher. One carries a Customer to handlers. The
 * other is a cancelable navigation event that wraps a browser automation object with the target
 * URL, frame, post data and headers. It also offers helpers that read the URL's query string as
 * key/value pairs. Another helper redirects the browser and cancels the navigation in progress.
 */
#region using directives

using System;

#endregion using directives

namespace AvalancheLauncher
{
    /// <summary>
    /// Carries one Customer to event handlers; the setter is internal, so only code in this
    /// assembly can replace it after construction.
    /// </summary>
    public class CustomerEventArgs : EventArgs
    {
        #region object variables

        public Customer Customer { get; internal set; }

        #endregion

        #region constructors

        public CustomerEventArgs(Customer customer)
        {
            this.Customer = customer;
        }

        #endregion
    }


    public class BootStrapperBrowserNavigatingEventArgs : System.ComponentModel.CancelEventArgs
    {
        #region public properies

        public Uri Url
        {
            get { return this._Url; }
        }

        public string Frame
        {
            get { return this._Frame; }
        }

        public object AutomationObject
        {
            get { return _pDisp; }
            set { _pDisp = value; }
        }

        /// <summary>
        /// Casts the stored automation object, giving null when it does not implement IWebBrowser2.
        /// </summary>
        public SHDocVw.IWebBrowser2 WebBrowser
        {
            get
            {
                return (_pDisp as SHDocVw.IWebBrowser2);
            }
        }

        public object PostDataRaw
        {
            get
            {
                return postData;
            }
        }

        /// <summary>
        /// Gives null when the raw post data is not a byte array; PostDataRaw still exposes the
        /// original object.
        /// </summary>
        public byte[] PostData
        {
            get
            {
                return (postData as byte[]);
            }
        }

        public bool ChildFrame
        {
            get
            {
                return this.childFrame;
            }
        }

        public System.Collections.Generic.Dictionary<string, string> GetDataInfo
        {
            get
            {
                // Uri.Query includes the leading '?', which is stripped before parsing; an empty
                // query yields a new empty dictionary rather than null.
                string strURL = _Url.Query;

                if (!String.IsNullOrEmpty(strURL))
                {

                    if (strURL.StartsWith("?"))
                    {
                        strURL = strURL.Remove(0, 1);
                    }

                    return parseKeyValueMethodForm(strURL);
                }

                return new System.Collections.Generic.Dictionary<string, string>();
            }
        }

        public string Headers
        {
            get
            {
                return (this.header as string);
            }
        }
        #endregion public properies

        #region privatemethods

        /// <summary>
        /// Splits on '&amp;' and then on '='. Segments without '=' are skipped, text after a second
        /// '=' is dropped, and values are kept as written, with no URL decoding. A repeated key
        /// keeps its last value, so "a=1&amp;b&amp;a=2=x" gives {a: "2"}.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> parseKeyValueMethodForm(string data)
        {
            System.Collections.Generic.Dictionary<string, string> d = new System.Collections.Generic.Dictionary<string, string>();
            string[] keyValues = data.Split('&');

            foreach (string keyValue in keyValues)
            {
                string[] pairs = keyValue.Split('=');
                if (pairs.Length >= 2)
                {
                    string key = pairs[0];
                    string value = pairs[1];

                    d[key] = value;
                }
            }

            return d;
        }

        #endregion privatemethods

        #region constructors & initializers

        /// <summary>
        /// _pDisp = automation,
        /// _url = url,
        ///   _frame = frame,
        /// postData = postData;
        ///   childFrame = childFrame;
        ///   header = header;
        /// </summary>
        public BootStrapperBrowserNavigatingEventArgs(object automation, Uri url, string frame, object postData, bool childFrame, object header)
        {
            _Url = url;
            _Frame = frame;
            _pDisp = automation;
            this.postData = postData;
            this.childFrame = childFrame;
            this.header = header;
        }

        #endregion constructors & initializers

        #region public methods

        /// <summary>
        /// Navigates to the new URL and Cancels the current Navigating event.
        /// </summary>
        public void NavigateURLReplacement(string newURL)
        {
            object noValue = null;
            // The optional Navigate arguments (flags, target frame, post data, headers) all
            // receive the same null reference.
            this.WebBrowser.Navigate(newURL, ref noValue, ref noValue, ref noValue, ref noValue);
            // Setting Cancel tells whoever raised this event to abandon the original navigation in
            // favour of the one just started.
            base.Cancel = true;
        }


        #endregion public methods

        #region object variables

        private Uri _Url;
        private string _Frame;
        private object _pDisp;
        private object postData;
        private bool childFrame;
        private object header;

        #endregion object variables
    }
}
