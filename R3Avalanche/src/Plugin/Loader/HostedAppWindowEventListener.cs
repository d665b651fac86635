/*
 * Wraps an IAppWindowEventListener so that each window event reaches it with the window argument
 * rewrapped as a HostedAppWindowInAppDomain, which shares this Sponsor and the plugin host object.
 * Each event runs on the calling thread, with no GuiAction, inside a local try/catch. Any
 * exception is stored as its ToString text in the host's Errors list instead of propagating.
 */
using System;
using R3.Avalanche.Core;
using R3.Avalanche.Types;
using R3.Avalanche.Windows;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;

namespace R3.Avalanche.Plugin.Loader {
    public class HostedAppWindowEventListener : SponsoredMarshalByRefObject, IAppWindowEventListener {
        private IAppWindowEventListener listener;
        private HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain;

        public HostedAppWindowEventListener(IAppWindowEventListener listener, HostedAvalanchePluginInAppDomain avalanchePluginInAppDomain, ISponsor sponsor) {
            this.Sponsor = sponsor;
            this.avalanchePluginInAppDomain = avalanchePluginInAppDomain;
            this.listener = listener;
        }

        #region IAppWindowEventListener Members

        public void HandleWindowDisposed(IAppWindow window) {
            executeIgnoreError(() =>
            {
                listener.HandleWindowDisposed(convertToHostedAppWindow(window));
            });
        }

        public void HandleWindowClosed(IAppWindow window) {
            executeIgnoreError(() =>
            {
                listener.HandleWindowClosed(convertToHostedAppWindow(window));
            });
        }

        public void HandleWindowActivated(IAppWindow window) {
            executeIgnoreError(() =>
            {
                listener.HandleWindowActivated(convertToHostedAppWindow(window));
            });
        }

        public void HandleWindowCaptionChanged(IAppWindow window) {
            executeIgnoreError(() =>
            {
                listener.HandleWindowCaptionChanged(convertToHostedAppWindow(window));
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds a new wrapper for each event. HostedAppWindowInAppDomain compares by its inner
        /// window, so the listener can still match the wrapper against windows it already holds.
        /// </summary>
        private HostedAppWindowInAppDomain convertToHostedAppWindow(IAppWindow window)
        {
            return new HostedAppWindowInAppDomain(base.Sponsor, window, avalanchePluginInAppDomain);
        }

        private void logException(Exception ex)
        {
            avalanchePluginInAppDomain.Errors.Add(ex.ToString());
        }

        /// <summary>
        /// Catches exceptions from the action and records their text, so a failing handler does not
        /// throw back to the code that raised the event.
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

    }
}
