/*
 * Wraps a plugin's IWebAppClientBehaviour and also exposes its template variables and functions
 * through ITemplateInfoSource. Lifecycle, message and command calls pass through the plugin host
 * object's ExecuteIgnoreError on the calling thread. Browse requests use the host's GUI-thread
 * guard, and page-not-found reports go through GuiAction.DoWithoutBlocking. Initialise gives the
 * plugin a HostedWebAppClientCapabilities built with this Sponsor.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedWebAppClientBehaviourInAppDomain : SponsoredMarshalByRefObject, IWebAppClientBehaviour, ITemplateInfoSource {
        private IWebAppClientBehaviour behaviour;
        private HostedAvalanchePluginInAppDomain custom;
       
        public HostedWebAppClientBehaviourInAppDomain(IWebAppClientBehaviour behaviour, HostedAvalanchePluginInAppDomain custom) {
            this.behaviour = behaviour;
            this.custom = custom;
        }

        /// <summary>
        /// Compares by the wrapped behaviour, so separate wrappers of one behaviour are equal; null
        /// or any other type gives false.
        /// </summary>
        public override bool Equals(object obj) {
            HostedWebAppClientBehaviourInAppDomain other = obj as HostedWebAppClientBehaviourInAppDomain;

            return other != null ? behaviour.Equals(other.behaviour) : false;
        }

        public override int GetHashCode() {
            return behaviour.GetHashCode();
        }

        public override string ToString() {
            return behaviour.ToString();
        }

        void executeIgnoreError(Action action) {
            custom.ExecuteIgnoreError(action);
        }

        T executeIgnoreError<T>(ActionWithResult<T> action) {
            return custom.ExecuteIgnoreError<T>(action);
        }

        void executeIgnoreErrorInGuiThread(Action method) {
            custom.ExecuteIgnoreErrorInGuiThread(method);
        }

        /// <summary>
        /// Exposes the plugin host object that this wrapper routes its calls through.
        /// </summary>
        public HostedAvalanchePluginInAppDomain AvalanchePlugin {
            get { return custom; }
        }

        /// <summary>
        /// Puts the action inside GuiAction.DoWithoutBlocking within the host's ExecuteIgnoreError,
        /// so the guard covers the dispatch.
        /// </summary>
        void executeIgnoreErrorWithoutBlockingInGuiThread(Action method) {
            custom.ExecuteIgnoreError(() => {
                GuiAction.DoWithoutBlocking(method);
            });
        }

        T executeIgnoreErrorInGuiThread<T>(ActionWithResult<T> method) {
            return custom.ExecuteIgnoreErrorInGuiThread<T>(method);
        }  

        #region IWebAppClientBehaviour Members

        public void HandleBrowseRequested(ref BrowseEventArgs args) {
            // The lambda cannot capture the ref argument, so a local copy goes to the plugin, and
            // after the call only Cancel is copied from local_args back to args.
            BrowseEventArgs local_args = args;
            executeIgnoreErrorInGuiThread(() => {
                behaviour.HandleBrowseRequested(ref local_args);
            });
            args.Cancel = local_args.Cancel;
        }

        public void Start() {
            executeIgnoreError(() => {
                behaviour.Start();
            });            
        }

        public void Stop() {
            executeIgnoreError(() => {
                behaviour.Stop();
            });    
        }

        public void Pause() {
            executeIgnoreError(() => {
                behaviour.Pause();
            });
        }

        public void Resume() {
            executeIgnoreError(() => {
                behaviour.Resume();
            });    
        }

        public void HandleAppStateChanged(AppStateChange change) {
            executeIgnoreError(() => {
                behaviour.HandleAppStateChanged(change);
            });
        }

        public void ExecutePluginCommand(AppCommand command) {
            executeIgnoreError(() => {
                behaviour.ExecutePluginCommand(command);
            });   
        }

        public void HandleIncomingEmail(EmailDetails details, ref bool handled) {
            // Copied into a local because ref parameters cannot be captured. The plugin's final
            // value is written back, so handled comes in false, the plugin sets it true, and the
            // caller gets true.
            bool is_handled = handled;
            executeIgnoreError(() => {
                behaviour.HandleIncomingEmail(details, ref is_handled);
            });
            handled = is_handled;
        }

        public void HandleIncomingTextMessage(TextMessageDetails details, ref bool handled) {
            bool is_handled = handled;
            executeIgnoreError(() => {
                behaviour.HandleIncomingTextMessage(details, ref is_handled);
            });
            handled = is_handled;
        }

        public void HandleIncomingPhoneCall(CallDetails details, PhoneState phoneState) {
            executeIgnoreError(() => {
                behaviour.HandleIncomingPhoneCall(details, phoneState);
            });    
        }

        public bool ScriptErrorsSuppressed {
            // Read directly with no error guard, so an exception here reaches the caller.
            get { return behaviour.ScriptErrorsSuppressed; }
        }

        #endregion

        #region ITemplateInfoSource Members

        public string[] GetVariableNames() {
            // The cast to ITemplateInfoSource runs when the method group becomes a delegate, which
            // is before the guarded call, so a behaviour without that interface throws to the
            // caller here. A null result becomes an empty array.
            return executeIgnoreError<string[]>(((ITemplateInfoSource)behaviour).GetVariableNames) ?? new string[0];
        }

        public object GetVariableValue(string variableName) {
            return executeIgnoreError<object>(() => {
                // Here the cast is inside the lambda, so it runs within the host's guard.
                return ((ITemplateInfoSource)behaviour).GetVariableValue(variableName);
            });
        }

        public object Call(string functionName, Dictionary<string, string> postData, Dictionary<string, string> getData, object[] args) {
            return executeIgnoreError<object>(() => {
                return ((ITemplateInfoSource)behaviour).Call(functionName, postData, getData, args);
            });
        }

        #endregion

        #region IWebAppClientBehaviour Members

        public void Initialise(IWebAppClientCapabilities webCapabilities) {
            //mask the original capabilities
            webCapabilities = new HostedWebAppClientCapabilities(base.Sponsor, (IInternalWebAppClientCapabilities)webCapabilities, custom);
            executeIgnoreError(() => {
                behaviour.Initialise(webCapabilities);
            });     
        }

        public void HandlePageNotFound(string errorMessage) {
            executeIgnoreErrorWithoutBlockingInGuiThread(() =>
            {
                behaviour.HandlePageNotFound(errorMessage);
            });
        }

        public object HandleWebScriptCall(string methodName, params object[] arguments) {
            // Uses its own try/catch instead of the host helper. On any exception the error goes
            // to the host's LogException and the caller gets null, the same result as a plugin
            // that returns null.
            try {
                return behaviour.HandleWebScriptCall(methodName, arguments);
            }
            catch (Exception ex) {
                custom.LogException(ex);
            }
            return null;
        }

        #endregion
    }
}
