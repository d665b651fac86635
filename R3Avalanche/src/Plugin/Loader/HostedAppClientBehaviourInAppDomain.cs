/*
 * Wraps a plugin's IAppClientBehaviour so that every call from the host goes through the plugin
 * host object's error-guarding helpers, and most calls run on the GUI thread through GuiAction.
 * Lifecycle calls and the email, text and phone handlers use GuiAction.Do. State-change and
 * plugin-command calls use GuiAction.DoWithoutBlocking. Objects passed to the plugin or returned
 * from it are wrapped in turn: the capabilities become a HostedAppClientCapabilities and the main
 * window a HostedAppWindowInAppDomain, and both share this object's Sponsor. Equality, hash code
 * and text all come from the wrapped behaviour.
 */
using System;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;
using R3.Avalanche.Windows;
using R3.Avalanche.Core;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedAppClientBehaviourInAppDomain : SponsoredMarshalByRefObject, IAppClientBehaviour {
        private IAppClientBehaviour behaviour;
        private HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain;
       
        public HostedAppClientBehaviourInAppDomain(IAppClientBehaviour obj, HostedAvalanchePluginInAppDomain hostedAvalanchePluginInAppDomain) {
            avalanchePluginInAppDomain = hostedAvalanchePluginInAppDomain;
            this.behaviour = obj;
        }
        
        /// <summary>
        /// Two wrappers are equal when they wrap equal behaviours, so a new wrapper around the same
        /// behaviour matches an existing one; null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj) {
            HostedAppClientBehaviourInAppDomain other = obj as HostedAppClientBehaviourInAppDomain;

            return other != null ? behaviour.Equals(other.behaviour) : false;
        }

        public override int GetHashCode() {
            return behaviour.GetHashCode();
        }

        public override string ToString() {
            return behaviour.ToString();
        }

        #region Helpers
        private void logException(Exception ex)
        {
            avalanchePluginInAppDomain.Errors.Add(ex.ToString());
        }

        /// <summary>
        /// Puts the action inside GuiAction.Do and hands that to the host's ExecuteIgnoreError, so
        /// the guard covers the GUI dispatch as well as the call.
        /// </summary>
        private void executeIgnoreError(Action method)
        {
            avalanchePluginInAppDomain.ExecuteIgnoreError(() =>
            {
                GuiAction.Do(method);
            });
        }

        private void executeIgnoreErrorWithoutBlocking(Action method)
        {
            avalanchePluginInAppDomain.ExecuteIgnoreError(() =>
            {
                GuiAction.DoWithoutBlocking(method);
            });
        }

        /// <summary>
        /// Hands the whole call to the host's ExecuteIgnoreErrorInGuiThread and returns the value
        /// that call produces.
        /// </summary>
        private T executeIgnoreError<T>(ActionWithResult<T> method)
        {
            return avalanchePluginInAppDomain.ExecuteIgnoreErrorInGuiThread(method);
        }
        #endregion

        #region IAppClientBehaviour Members
        public void Start()
        {
            executeIgnoreError(() =>
            {
                // The behaviour method is wrapped in GuiAction.Do here and again inside the
                // helper, so the call passes through two GuiAction.Do layers.
                GuiAction.Do(behaviour.Start);
            });
        }

        public void Stop()
        {
            executeIgnoreError(() =>
            {
                GuiAction.Do(behaviour.Stop);
            });
        }

        public void Pause()
        {
            executeIgnoreError(() =>
            {
                GuiAction.Do(behaviour.Pause);
            });
        }

        public void Resume()
        {
            executeIgnoreError(() =>
            {
                GuiAction.Do(behaviour.Resume);
            });
        }

        public void HandleAppStateChanged(AppStateChange change)
        {
            // Unlike the lifecycle calls, this goes through GuiAction.DoWithoutBlocking, with no
            // inner GuiAction.Do around the behaviour call.
            executeIgnoreErrorWithoutBlocking(() =>
            {
                behaviour.HandleAppStateChanged(change);
            });
        }

        public void ExecutePluginCommand(AppCommand command) {
            executeIgnoreErrorWithoutBlocking(() =>
            {
                behaviour.ExecutePluginCommand(command);
            });
        }

        public void HandleIncomingEmail(EmailDetails details, ref bool handled) {
            // A lambda cannot capture a ref parameter, so the flag is copied to a local, passed by
            // reference inside the lambda and copied back afterwards. For example, handled comes
            // in false, the plugin sets it true, and the caller sees true.
            bool is_handled = handled;
            executeIgnoreError(() =>
            {
                GuiAction.Do(() =>
                {
                    behaviour.HandleIncomingEmail(details, ref is_handled);
                });
            });
            handled = is_handled;
        }

        public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled) {
            bool is_handled = handled;
            executeIgnoreError(() =>
            {
                GuiAction.Do(() =>
                {
                    behaviour.HandleIncomingTextMessage(details, ref is_handled);
                });
            });
            handled = is_handled;
        }

        public void HandlePhoneStateChanged(CallDetails details, PhoneState phoneState) {
            executeIgnoreError(() =>
            {
                GuiAction.Do(() =>
                {
                    behaviour.HandlePhoneStateChanged(details, phoneState);
                });
            });
        }

        public void Initialise(IWindowedAppClientCapabilities windowedAppClientCapabilities) {
            //mask the original capabilities
            windowedAppClientCapabilities = new HostedAppClientCapabilities(base.Sponsor, (IInternalWindowedAppClientCapabilities)windowedAppClientCapabilities, avalanchePluginInAppDomain);
            // The argument must implement IInternalWindowedAppClientCapabilities. The cast runs
            // before the guarded call, so a failed cast throws straight to the caller. The plugin
            // receives the wrapper, not the original object.
            executeIgnoreError(() =>
            {
                GuiAction<IWindowedAppClientCapabilities>.Do(behaviour.Initialise, windowedAppClientCapabilities);
            });
        }

        public IAppWindow MainWindow {
            get
            {
                // Each read fetches behaviour.MainWindow through the host's Invoker and wraps it
                // in a new HostedAppWindowInAppDomain that shares this Sponsor. That wrapper
                // compares by its inner window, so repeated reads give equal objects.
                return executeIgnoreError<IAppWindow>(() =>
                {
                    return new HostedAppWindowInAppDomain(base.Sponsor, InternalInvokeUtils<IAppWindow>.InvokeWithReturn(avalanchePluginInAppDomain.Invoker, () => { return behaviour.MainWindow; }), avalanchePluginInAppDomain);
                });
            }
        }

        #endregion
    }
}
