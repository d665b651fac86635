/*
 * Extends the WinForms WebBrowser with events raised before the browser acts. CreateSink connects
 * a BrowserEvents sink to the ActiveX control's DWebBrowserEvents2, and DetachSink disconnects it.
 * The sink forwards BeforeNavigate2 and NewWindow3 to beforeNavigate and newWindow, which build
 * BrowserExtendedNavigatingEventArgs, raise StartNavigate or StartNewWindow, and write the
 * handler's Cancel and AutomationObject back into the browser's ref arguments. Overrides for
 * document, progress, key and window messages raise the other events.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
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
        /// <summary>
        /// Win32 message ids: a key going down, a window being destroyed, and the notice a parent
        /// gets about a child window.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_DESTROY = 0x0002;
        private const int WM_PARENTNOTIFY = 0x0210;

        public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNavigate;
        public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNewWindow;
        public event Action<Keys> OnKeyPressed;
        public event EventHandler DownloadComplete;
        public event EventHandler ReadyStateChanged;
        public event Action Closing;

        /// <summary>
        /// Starts at the enum's default, so the first progress event with any other state raises
        /// ReadyStateChanged.
        /// </summary>
        private WebBrowserReadyState lastReadyState;

        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Joins the browser's own events (DWebBrowserEvents2) after WebBrowser's: BeforeNavigate2
        /// gives StartNavigate the posted data and its headers, NewWindow3 gives StartNewWindow the
        /// new window's address and takes back the browser that is to show it.
        /// </summary>
        protected override void CreateSink()
        {
            base.CreateSink();
            // Kept so DetachSink can disconnect this sink.
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new BrowserEvents(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (cookie != null)
            {
                // Disconnected before the base detaches, the reverse of CreateSink's order;
                // clearing the cookie makes a second DetachSink skip this step.
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        private void beforeNavigate(string url, string frame, byte[] postData, string headers, ref bool cancel)
        {
            // True only when a page is already loaded and the navigation names a frame.
            bool childFrame = Document != null && !string.IsNullOrEmpty(frame);
            // RelativeOrAbsolute lets a relative address through without throwing; its query is
            // not parsed, so GetDataInfo stays empty.
            var args = new BrowserExtendedNavigatingEventArgs(new Uri(url, UriKind.RelativeOrAbsolute), frame, childFrame, UrlContext.None);
            // The fields of a url-encoded form, less a trailing NUL.
            if (postData != null && headers != null && headers.IndexOf("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // For example, posted bytes "a=1&b=2" followed by a NUL give {a: "1", b: "2"};
                // other content types leave PostDataInfo empty.
                args.PostDataInfo = BrowserExtendedNavigatingEventArgs.ParseFields(Encoding.ASCII.GetString(postData).TrimEnd('\0'));
            }

            if (StartNavigate != null)
            {
                StartNavigate(this, args);
            }

            // With no StartNavigate handler, Cancel stays false and the navigation goes ahead.
            cancel = args.Cancel;
            if (args.Cancel && args.ReplacementURL != null)
            {
                // Posted to the message queue, so the new navigation starts after this event
                // returns and the browser has taken the cancel; it reuses the original frame name.
                BeginInvoke((Action)(() => Navigate(args.ReplacementURL, args.Frame)));
            }
        }

        /// <summary>
        /// The host may hand back, as AutomationObject, the browser that is to show the new window.
        /// </summary>
        private void newWindow(ref object ppDisp, ref bool cancel, uint flags, string url)
        {
            // Without a handler, ppDisp and cancel keep the values the browser passed, so the
            // browser opens the window itself.
            if (StartNewWindow != null)
            {
                var args = new BrowserExtendedNavigatingEventArgs(new Uri(url, UriKind.RelativeOrAbsolute), null, false, (UrlContext)flags);
                StartNewWindow(this, args);
                // Null unless the handler set AutomationObject.
                ppDisp = args.AutomationObject;
                cancel = args.Cancel;
            }
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);

            if (DownloadComplete != null)
            {
                // WebBrowser raises DocumentCompleted for each frame as well as for the page, so a
                // page with frames can raise DownloadComplete more than once.
                DownloadComplete(this, EventArgs.Empty);
            }
        }

        protected override void OnProgressChanged(WebBrowserProgressChangedEventArgs e)
        {
            base.OnProgressChanged(e);

            // ReadyState is compared only on progress events, so a change with no progress event
            // after it goes unreported.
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
                // WParam carries the virtual-key code and the current modifiers are OR-ed in; for
                // example, Ctrl held with F gives Keys.F | Keys.Control. The message still reaches
                // the base afterwards.
                OnKeyPressed((Keys)msg.WParam.ToInt32() | ModifierKeys);
            }

            return base.PreProcessMessage(ref msg);
        }

        protected override void WndProc(ref Message m)
        {
            // A page that calls window.close() destroys the browser's own window.
            if (m.Msg == WM_PARENTNOTIFY && (m.WParam.ToInt32() & 0xFFFF) == WM_DESTROY && Closing != null)
            {
                // The low word of a WM_PARENTNOTIFY WParam holds the child's message, so this
                // fires when a child window is destroyed; the message still reaches the base
                // below.
                Closing();
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// ClassInterface None exposes no class interface, so COM reaches the sink only through
        /// DWebBrowserEvents2.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class BrowserEvents : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly ExtendedWebBrowser browser;

            public BrowserEvents(ExtendedWebBrowser browser)
            {
                this.browser = browser;
            }

            public void BeforeNavigate2(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel)
            {
                browser.beforeNavigate((string)URL, TargetFrameName as string, PostData as byte[], Headers as string, ref Cancel);
            }

            public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
            {
                // bstrUrlContext is not passed on.
                browser.newWindow(ref ppDisp, ref Cancel, dwFlags, bstrUrl);
            }
        }
    }

    /// <summary>
    /// The browser's events (DWebBrowserEvents2) that ExtendedWebBrowser takes.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The browser raises these events through IDispatch by dispatch id, so these ids, not the
        /// method names, decide which method is called.
        /// </summary>
        [DispId(250)]
        void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object Flags, [In] ref object TargetFrameName, [In] ref object PostData, [In] ref object Headers, [In, Out] ref bool Cancel);

        [DispId(273)]
        void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel, [In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
    }
}
