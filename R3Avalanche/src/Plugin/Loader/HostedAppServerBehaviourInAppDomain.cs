/*
 * Wraps a plugin's IAppServerBehaviour so that each host call is handed to the plugin host
 * object's ExecuteIgnoreError on the calling thread. Only the two-argument helper can add
 * GuiAction.Do, and only when its flag is true. Capabilities passed to Startup are wrapped in a
 * HostedAppServerCapabilities that shares this Sponsor. EvaluateCondition uses its own try/catch
 * instead of the host helper.
 */
using System;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedAppServerBehaviourInAppDomain : SponsoredMarshalByRefObject, IAppServerBehaviour {
        private IAppServerBehaviour behaviour;
        private HostedAvalanchePluginInAppDomain custom;
       
        public HostedAppServerBehaviourInAppDomain(IAppServerBehaviour behaviour, HostedAvalanchePluginInAppDomain custom) {
            this.behaviour = behaviour;
            this.custom = custom;
        }

        /// <summary>
        /// Compares by the wrapped behaviour; a null or non-wrapper argument gives false.
        /// </summary>
        public override bool Equals(object obj) {
            HostedAppServerBehaviourInAppDomain other = obj as HostedAppServerBehaviourInAppDomain;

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
            custom.Errors.Add(ex.ToString());
        }

        /// <summary>
        /// When inGuiThread is true, the action is put inside GuiAction.Do before the host guard
        /// runs. When it is false, the action goes to the guard unchanged, the same as the
        /// one-argument overload.
        /// </summary>
        private void executeIgnoreError(Action method, bool inGuiThread)
        {
            if (inGuiThread)
            {
                custom.ExecuteIgnoreError(() =>
                {
                    GuiAction.Do(method);
                });
            }
            else
            {
                custom.ExecuteIgnoreError(method);
            }
        }

        private void executeIgnoreError(Action method)
        {
            custom.ExecuteIgnoreError(method);
        }     

        private T executeIgnoreError<T>(ActionWithResult<T> method)
        {
            return custom.ExecuteIgnoreError<T>(method);
        }
        #endregion

        #region IAppServerBehaviour Members

        public void Startup(IAppServerCapabilities capabilities) {
            executeIgnoreError(() =>
            {
                behaviour.Startup(new HostedAppServerCapabilities(base.Sponsor, custom, capabilities));
            });
        }

        public void Shutdown() {
            executeIgnoreError(() =>
            {
                behaviour.Shutdown();
            });      
        }

        public void ProcessAppCommand(AppCommand command, AppCommandResultsHolder results) {
            executeIgnoreError(() =>
            {
                // The plugin writes into a new holder, and only its RawResult is copied into the
                // caller's holder. If ProcessAppCommand throws, the copy line is never reached and
                // the caller's RawResult stays as it was.
                AppCommandResultsHolder plugin_results = new AppCommandResultsHolder();
                behaviour.ProcessAppCommand(command, plugin_results);
                results.RawResult = plugin_results.RawResult;
            }, false);
        }

        public InfoTreeNodeCollection GetAssessableStateInfo() {
            return executeIgnoreError(() =>
            {
                return behaviour.GetAssessableStateInfo();
            });
        }

        public bool EvaluateCondition(AppCondition condition, ref bool result) {
            try {
                // Called directly, not through the host helper, so the ref result goes straight to
                // the plugin. On an exception the error's text is added to the host's Errors and
                // false is returned, and result keeps whatever the plugin wrote before it threw.
                return behaviour.EvaluateCondition(condition, ref result);
            }
            catch (Exception ex) {
                logException(ex);
            }
            return false;
        }

        #endregion
    }
}
