/*
 * Wraps an IAppWindow from a plugin so host code can drive it. Most members catch failures and log
 * them instead of throwing. Reads of window state go through InternalInvokeUtils with the plugin
 * host's Invoker. Most writes and commands go through GuiAction.Do, while BringToFront, SendToBack
 * and MakeActiveAndVisible use GuiAction.DoWithoutBlocking. A failed getter returns its type's
 * default value, and some string getters turn that into an empty string. Listeners passed in are
 * wrapped in HostedAppWindowEventListener, and a ManagedForm window is given this wrapper's
 * Sponsor.
 */
using System;
using System.Drawing;
using Autofac;
using R3.Avalanche.Core;
using R3.Avalanche.Types;
using System.Windows.Forms;
using R3.Avalanche.Windows;
using System.Drawing.Imaging;
using System.Runtime.Remoting.Lifetime;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedAppWindowInAppDomain : SponsoredMarshalByRefObject, IAppWindow {

        #region Instance variables

        private IAppWindow window;
        private HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain;
        /// <summary>
        /// Optional action that HandleModalDialogCloseCallback runs with the inner window; it is
        /// null when the three-argument constructor is used.
        /// </summary>
        private Action<IAppWindow> modalDialogCloseCallback;

        public HostedAppWindowInAppDomain(ISponsor sponsor, IAppWindow window, HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain)
            : this(sponsor, window, avalanchePluginInAppDomain, null) {
        }

        public HostedAppWindowInAppDomain(ISponsor sponsor, IAppWindow window, HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain, Action<IAppWindow> modalDialogCloseCallback) {
            this.Sponsor = sponsor;
            // Giving a ManagedForm window the same sponsor puts the wrapper and the form under one
            // lifetime sponsor; other window types keep their own.
            ManagedForm form = window as R3.Avalanche.Windows.ManagedForm;
            if (form != null) {
                form.Sponsor = sponsor;
            }
            this.window = window;
            this.avalanchePluginInAppDomain = avalanchePluginInAppDomain;
            this.modalDialogCloseCallback = modalDialogCloseCallback;
        }

        /// <summary>
        /// Equality and hashing follow the inner window, so wrappers created separately for one
        /// window compare equal.
        /// </summary>
        public override bool Equals(object obj) {
            HostedAppWindowInAppDomain other = obj as HostedAppWindowInAppDomain;

            return other != null ? window.Equals(other.window) : false;
        }

        public override int GetHashCode() {
            return window.GetHashCode();
        }

        public override string ToString() {
            return window.ToString();
        }

        #endregion

        #region Helpers

        private void logException(Exception ex)
        {
            avalanchePluginInAppDomain.Errors.Add(ex.ToString());
        }

        /// <summary>
        /// Runs the action and stores any exception's ToString text in the plugin host's Errors
        /// list, so callers of the wrapper see no exception.
        /// </summary>
        private void executeIgnoreError(Action method)
        {
            try
            {
                method();
            }
            catch (Exception ex)
            {
                logException(ex);
            }
        }

        /// <summary>
        /// On an exception the caller gets default(T): null for references, 0 for int, false for
        /// bool, and the zero value for enums, which for FormWindowState is Normal.
        /// </summary>
        private T executeIgnoreError<T>(ActionWithResult<T> method)
        {
            try
            {
                return method();
            }
            catch (Exception ex)
            {
                logException(ex);
            }

            return default(T);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposal of the inner window is sent through GuiAction.Do; the wrapper's own fields need
        /// no release.
        /// </summary>
        public void Dispose() {
            executeIgnoreError(() =>
            {
                GuiAction.Do(window.Dispose);
            });
        }

        #endregion

        #region IAppWindow Members

        public Form RemoteForm
        {
            // Null when the inner window is not a Form.
            get { return window as Form; }
        }

        public HostedAvalanchePluginInAppDomain HostedPlugin
        {
            get { return avalanchePluginInAppDomain; }
        }

        public string UniqueWindowId
        {
            // Read directly, not through the Invoker. A null id and a failed read both come back
            // as an empty string.
            get { return executeIgnoreError<string>(() => window.UniqueWindowId) ?? ""; }
        }

        public int TaskID
        {
            // Reads go through the host's Invoker, while writes go through GuiAction.Do; a failed
            // read returns 0.
            get { return executeIgnoreError<int>(() => InternalInvokeUtils<int>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.TaskID)); }
            set
            {
                executeIgnoreError(() =>
                    {
                        GuiAction.Do(() => { window.TaskID = value; });
                    });
            }
        }

        public System.Drawing.Image IconImageSmall
        {
            get {
                // Always throws; image data must be read through IconImageAsByteArray, which
                // converts the inner window's small icon.
                throw new ArgumentException("You shouldn't use this property, but use IconImageAsByteArray property instead.");
            }
        }

        public System.Drawing.Image IconImageMedium
        {
            get
            {
                throw new ArgumentException("You shouldn't use this property, but use IconImageAsByteArray property instead."); 
            }
        }

        public Byte[] IconImageAsByteArray
        {
            get { return executeIgnoreError<byte[]>(getIconImageAsByteArray); }
        }
        /// <summary>
        /// Returns null when the window has no small icon, and otherwise converts the icon with
        /// InternalImageUtils. The icon is read on the calling thread, not through the Invoker.
        /// </summary>
        private byte[] getIconImageAsByteArray()
        {
            if(window.IconImageSmall == null)
                return null;

            return InternalImageUtils.GetImageDataFromBitmap(window.IconImageSmall);
        }
        public void HandleShuttingDownWarning(ExerciseEndingProximity proximity) {
            executeIgnoreError(() =>
            {
                GuiAction<ExerciseEndingProximity>.Do(window.HandleShuttingDownWarning, proximity);
            });
        }

        public void Show() {
            executeIgnoreError(() =>
            {
                GuiAction.Do(window.Show);
            });
        }

        public void Close() {
            executeIgnoreError(() =>
            {
                GuiAction.Do(window.Close);
            });
        }

        public void BringToFront() {
            executeIgnoreError(() =>
            {
                //We can no longer wait for events to be processed, because the call to bring to window to front
                //will have caused a deactivation, 
                GuiAction.DoWithoutBlocking(window.BringToFront);
            });
        }

        public void SendToBack() {
            executeIgnoreError(() =>
            {
                // Like BringToFront, this does not wait for the GUI thread to finish the call.
                GuiAction.DoWithoutBlocking(window.SendToBack);
            });
        }

        public void MakeActiveAndVisible() {
            executeIgnoreError(() =>
            {
                GuiAction.DoWithoutBlocking(() => { window.MakeActiveAndVisible(); });
            });
        }

        public string WindowCaption
        {
            // A failed read and a null caption both give an empty string.
            get { return executeIgnoreError<string>(() => InternalInvokeUtils<string>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.WindowCaption)) ?? ""; }
            set
            {
                executeIgnoreError(() =>
                {
                    GuiAction.Do(() => { window.WindowCaption = value; });
                });
            }
        }

        public bool Visible
        {
            // False when the read fails.
            get { return executeIgnoreError<bool>(() => InternalInvokeUtils<bool>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.Visible)); }
        }

        public FormWindowState WindowState
        {
            // A failed read yields default(FormWindowState), which is Normal.
            get { return executeIgnoreError<FormWindowState>(() => InternalInvokeUtils<FormWindowState>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.WindowState)); }
            set
            {
                executeIgnoreError(() =>
                {
                    GuiAction.Do(() => { window.WindowState = value; });
                });
            }
        }

        public bool Enabled
        {
            get { return executeIgnoreError<bool>(() => InternalInvokeUtils<bool>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.Enabled)); }
            set
            {
                executeIgnoreError(() =>
                {
                    GuiAction.Do(() => { window.Enabled = value; });
                });
            }
        }

        public int PreferredMonitor
        {
            // Read-only here; a failed read falls back to 0.
            get { return executeIgnoreError<int>(() => InternalInvokeUtils<int>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.PreferredMonitor)); }
        }

        public ScreenPositioningStyle PreferredScreenPosition
        {
            get { return executeIgnoreError<ScreenPositioningStyle>(() => InternalInvokeUtils<ScreenPositioningStyle>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => window.PreferredScreenPosition)); }
        }

        public void SetPaused(bool isNowPaused) {
            executeIgnoreError(() =>
            {
                GuiAction<bool>.Do(window.SetPaused, isNowPaused);
            });
        }

        public void AttachAppWindowEventListener(IAppWindowEventListener listener) {
            executeIgnoreError(() =>
            {
                // Each call wraps the listener in a new HostedAppWindowEventListener with this
                // Sponsor, so the inner window's events reach the listener with their window
                // argument rewrapped.
                GuiAction<IAppWindowEventListener>.Do(window.AttachAppWindowEventListener, convertToHostedAppWindowListener(listener));
            });
        }

        public void DetachAppWindowEventListener(IAppWindowEventListener listener) {
            executeIgnoreError(() =>
            {
                GuiAction<IAppWindowEventListener>.Do(window.DetachAppWindowEventListener, convertToHostedAppWindowListener(listener));
            });
        }

        private HostedAppWindowEventListener convertToHostedAppWindowListener(IAppWindowEventListener listener)
        {
            return new HostedAppWindowEventListener(listener, avalanchePluginInAppDomain, this.Sponsor);
        }

        public void AttachWndProcEventListener(IManagedWindowEventListener listener) {
            executeIgnoreError(() =>
            {
                // WndProc listeners are passed through unwrapped, unlike the app window listeners
                // above.
                GuiAction<IManagedWindowEventListener>.Do(window.AttachWndProcEventListener, listener);
            });
        }

        public void DetachWndProcEventListener(IManagedWindowEventListener listener) {
            executeIgnoreError(() =>
            {
                GuiAction<IManagedWindowEventListener>.Do(window.DetachWndProcEventListener, listener);
            });
        }

        public void HandleAppStateChanged(AppStateChange change) {
            executeIgnoreError(() =>
            {
                GuiAction<AppStateChange>.Do(window.HandleAppStateChanged, change);
            });
        }

        public void Start() {
            executeIgnoreError(() =>
            {
                GuiAction.Do(window.Start);
            });
        }

        public void Stop() {
            executeIgnoreError(() =>
            {
                GuiAction.Do(window.Stop);
            });
        }

        public void SetBounds(int left, int top, int width, int height) {
            executeIgnoreError(() =>
            {
                GuiAction.Do(() => { window.SetBounds(left, top, width, height); });
            });
        }

        public void HandleModalDialogCloseCallback() {
            // Does nothing when no callback was supplied. Otherwise the callback receives the
            // inner window, not this wrapper, through GuiAction.Do.
            if (modalDialogCloseCallback != null) {
                executeIgnoreError(() =>
                {
                    GuiAction.Do(() => { modalDialogCloseCallback(window); });
                });
            }
        }

        #endregion

    }
}
