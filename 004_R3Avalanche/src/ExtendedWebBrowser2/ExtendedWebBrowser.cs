using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ExtendedWebBrowser2
{
    /// <summary>
    /// A WebBrowser that lets its host decide every navigation and new window before the browser
    /// acts (StartNavigate, StartNewWindow), and tells it of key presses, finished downloads and a
    /// page closing its own window.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_DESTROY = 0x0002;
        private const int WM_PARENTNOTIFY = 0x0210;

        public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNavigate;
        public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNewWindow;
        public event Action<Keys> OnKeyPressed;
        public event EventHandler DownloadComplete;
        public event EventHandler ReadyStateChanged;
        public event Action Closing;

        private WebBrowserReadyState lastReadyState;

        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            bool childFrame = Document != null && !string.IsNullOrEmpty(e.TargetFrameName);
            var args = new BrowserExtendedNavigatingEventArgs(e.Url, e.TargetFrameName, childFrame, UrlContext.None);

            if (StartNavigate != null)
            {
                StartNavigate(this, args);
            }

            if (args.Cancel)
            {
                e.Cancel = true;
                if (args.ReplacementURL != null)
                {
                    BeginInvoke((Action)(() => Navigate(args.ReplacementURL, args.Frame)));
                }
                return;
            }

            base.OnNavigating(e);
        }

        protected override void OnNewWindow(CancelEventArgs e)
        {
            Uri url;
            // WebBrowser does not name the new window's address; the link under the pointer is
            // the one the status bar shows.
            if (StartNewWindow != null && Uri.TryCreate(StatusText, UriKind.Absolute, out url))
            {
                var args = new BrowserExtendedNavigatingEventArgs(url, null, false, UrlContext.UserInited);
                StartNewWindow(this, args);
                // The host opens the window itself.
                e.Cancel = true;
                return;
            }

            base.OnNewWindow(e);
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);

            if (DownloadComplete != null)
            {
                DownloadComplete(this, EventArgs.Empty);
            }
        }

        protected override void OnProgressChanged(WebBrowserProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);

            if (ReadyState != lastReadyState)
            {
                lastReadyState = ReadyState;
                if (ReadyStateChanged != null)
                {
                    ReadyStateChanged(this, EventArgs.Empty);
                }
            }
        }

        public override bool PreProcessMessage(ref Message msg)
        {
            if (msg.Msg == WM_KEYDOWN && OnKeyPressed != null)
            {
                OnKeyPressed((Keys)msg.WParam.ToInt32() | ModifierKeys);
            }

            return base.PreProcessMessage(ref msg);
        }

        protected override void WndProc(ref Message m)
        {
            // A page that calls window.close() destroys the browser's own window.
            if (m.Msg == WM_PARENTNOTIFY && (m.WParam.ToInt32() & 0xFFFF) == WM_DESTROY && Closing != null)
            {
                Closing();
            }

            base.WndProc(ref m);
        }
    }
}
