/*
 * Adds a second COM event sink to the WebBrowser's ActiveX control so that its DWebBrowserEvents2
 * notifications reach managed code. CreateSink connects this sink after the base sink, and
 * DetachSink disconnects it before the base sink is detached. For each BeforeNavigate2 call, the
 * sink builds event args, raises StartNavigate, and writes the handlers' Cancel choice back to the
 * control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AvalancheLauncher
{
    /// <summary>
    /// The hosted browser of the account pages. It raises StartNavigate from the browser's
    /// BeforeNavigate2 event, which, unlike Navigating, carries the post data and headers.
    /// </summary>
    public class BootstrapperBrowser : WebBrowser
    {
        AxHost.ConnectionPointCookie _cookie;
        BrowserEventSink _sink;

        public event EventHandler<BootStrapperBrowserNavigatingEventArgs> StartNavigate;

        protected override void CreateSink()
        {
            base.CreateSink();
            _sink = new BrowserEventSink(this);
            // The cookie attaches the sink to the control's connection point for the events
            // interface, and it is what DetachSink has to disconnect.
            _cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, _sink, typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // The null check lets DetachSink run when no sink was connected, and clearing the
            // cookie stops a second Disconnect.
            if (_cookie != null)
            {
                _cookie.Disconnect();
                _cookie = null;
            }
            base.DetachSink();
        }

        protected virtual void OnStartNavigate(BootStrapperBrowserNavigatingEventArgs e)
        {
            StartNavigate?.Invoke(this, e);
        }

        /// <summary>
        /// The control calls this dispatch interface by dispid, so BeforeNavigate2 (dispid 250) is
        /// the only member that needs declaring.
        /// </summary>
        [ComImport]
        [Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
        [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
        [TypeLibType(TypeLibTypeFlags.FHidden)]
        public interface DWebBrowserEvents2
        {
            [DispId(250)]
            void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object URL, [In] ref object flags,
                [In] ref object targetFrameName, [In] ref object postData, [In] ref object headers, [In, Out] ref bool cancel);
        }

        [ClassInterface(ClassInterfaceType.None)]
        class BrowserEventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            readonly BootstrapperBrowser _browser;

            public BrowserEventSink(BootstrapperBrowser browser)
            {
                _browser = browser;
            }

            public void BeforeNavigate2(object pDisp, ref object URL, ref object flags, ref object targetFrameName,
                ref object postData, ref object headers, ref bool cancel)
            {
                // URL arrives as a VARIANT holding a string, and new Uri throws on a relative or
                // malformed one. The flag after postData is true when pDisp is not the control
                // itself, which means a frame inside the page is navigating.
                var args = new BootStrapperBrowserNavigatingEventArgs(pDisp, new Uri((string)URL), targetFrameName as string,
                    postData, pDisp != _browser.ActiveXInstance, headers);
                _browser.OnStartNavigate(args);
                // Writing Cancel back through the ref parameter is what makes the control stop the
                // navigation when a handler sets it.
                cancel = args.Cancel;
            }
        }
    }
}
