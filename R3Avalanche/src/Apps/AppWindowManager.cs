/*
 * Keeps a registry of app windows keyed by unique window id, attaching each one to this manager's
 * event listener, to the client-side data model when it is a core window, and to a restricted-area
 * manager that receives its window messages. Windows hosted in another AppDomain use their
 * plugin's restricted-area manager, and the rest use the main one that Start creates, so Start
 * must run before windows are registered or paddings are set. Reserved screen paddings are
 * remembered per screen index, pushed to the main manager and to each plugin's manager, and pushed
 * again when display settings change. Callbacks from windows are passed to GuiAction, and each
 * notification from this manager is raised on its own new thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Windows;
using System.Threading;
using R3.Avalanche.Client;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// App Window Manager
    /// </summary>
    /// <remarks>
    /// Acts as a registry for all windows that an app creates. 
    /// Does not close or shut down windows of its own accord.
    /// Has knowledge of general window events (such as 
    /// being closed or activated).
    /// </remarks>
    [Serializable]
    public class AppWindowManager : SponsoredMarshalByRefObject, IAppWindowManager, IAppWindowEventListener
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// An entry exists from the end of RegisterWindow until unregisterWindow removes it.
        /// </summary>
        private readonly Dictionary<string, IAppWindow> appWindows;
        /// <summary>
        /// Last padding set for each user screen index, kept so it can be reapplied after display
        /// settings change.
        /// </summary>
        readonly Dictionary<int, Padding> screenPaddings;

        RestrictedAreaManager mainRestrictedAreaManager;

        public AppWindowManager()
        {
            appWindows = new Dictionary<string, IAppWindow>();
            this.screenPaddings = new Dictionary<int, Padding>();
        }

        #region Start/Stop
        public void Start()
        {
            mainRestrictedAreaManager = new RestrictedAreaManager(new ScreenBoundProvider());
            DisplayManager.OnDisplaySettingsChanged += handleDisplaySettingsChanged;
        }

        /// <summary>
        /// The null check lets Stop be called again, or before Start, without disposing twice.
        /// </summary>
        public void Stop()
        {
            DisplayManager.OnDisplaySettingsChanged -= handleDisplaySettingsChanged;
            if (mainRestrictedAreaManager != null)
            {
                mainRestrictedAreaManager.Dispose();
                mainRestrictedAreaManager = null;
            }
        }
        #endregion

        private void handleDisplaySettingsChanged(object sender, EventArgs e)
        {
            refreshScreenPadding();
        }

        private void refreshScreenPadding()
        {
            lock (syncRoot)
            {
                foreach (int screen in this.screenPaddings.Keys)
                {
                    setReservedScreenPaddingToRestrictedAreaManager(screen, this.screenPaddings[screen]);
                }
            }
        }

        #region IAppWindowManager Members
        /// <summary>
        /// A duplicate id throws instead of replacing the registered window. All attachments happen
        /// before the window enters the dictionary, and the opened notification is raised last.
        /// </summary>
        public void RegisterWindow(int task_id, IAppWindow window)
        {
            lock (syncRoot)
            {
                if (appWindows.ContainsKey(window.UniqueWindowId) == false)
                {
                    window.TaskID = task_id;
                    window.AttachAppWindowEventListener(this);

                    ICoreAppWindow coreWindow = window as ICoreAppWindow;
                    if (coreWindow != null)
                    {
                        coreWindow.AttachToClientSideDataModel();
                    }

                    registerWindowToRestrictedAreaManager(window);
                    appWindows[window.UniqueWindowId] = window;
                    fireWindowManagerEvent(AppWindowManagerEventType.WindowOpened, window);
                }
                else
                {
                    throw new Exception("RegisterWindow: window already registered for this app!");
                }
            }
        }

        /// <summary>
        /// Unregistered windows are ignored; the stored instance is detached rather than the
        /// argument, so listeners are removed from the same object they were attached to.
        /// </summary>
        public void UnregisterWindow(IAppWindow window)
        {
            lock (syncRoot)
            {
                if (appWindows.ContainsKey(window.UniqueWindowId) == true)
                {
                    unregisterWindow(appWindows[window.UniqueWindowId]);
                }
            }
        }

        private void registerWindowToRestrictedAreaManager(IAppWindow window)
        {
            HostedAppWindowInAppDomain hostedAppWindow = window as HostedAppWindowInAppDomain;
            if (hostedAppWindow != null)
            {
                HostedAvalanchePluginInAppDomain plugin = hostedAppWindow.HostedPlugin;
                window.AttachWndProcEventListener(plugin.RestrictedAreaManager);
            }
            else
            {
                window.AttachWndProcEventListener(this.mainRestrictedAreaManager);
            }
        }

        private void unregisterWindowFromRestrictedAreaManager(IAppWindow window)
        {
            HostedAppWindowInAppDomain hostedAppWindow = window as HostedAppWindowInAppDomain;
            if (hostedAppWindow != null)
            {
                HostedAvalanchePluginInAppDomain plugin = hostedAppWindow.HostedPlugin;
                window.DetachWndProcEventListener(plugin.RestrictedAreaManager);
            }
            else
            {
                window.DetachWndProcEventListener(this.mainRestrictedAreaManager);
            }
        }

        /// <summary>
        /// Applies the padding to the main manager and to every plugin class's manager; plugins
        /// without one are skipped. Both callers hold syncRoot.
        /// </summary>
        private void setReservedScreenPaddingToRestrictedAreaManager(int user_screen_index, Padding padding)
        {
            this.mainRestrictedAreaManager.SetReservedScreenPadding(user_screen_index, padding);
            foreach (IInternalAvalanchePlugin plugin in CustomizationHub.MainInstance.PluginGroup.PluginClasses)
            {
                RestrictedAreaManager raManager = plugin.RestrictedAreaManager;
                if (raManager != null)
                {
                    raManager.SetReservedScreenPadding(user_screen_index, padding);
                }
            }
        }

        public bool IsWindowRegistered(IAppWindow window)
        {
            lock (syncRoot)
            {
                return appWindows.ContainsKey(window.UniqueWindowId);
            }
        }

        /// <summary>
        /// Scans every registered window, and returns an empty array rather than null when the task
        /// has none.
        /// </summary>
        public IAppWindow[] GetWindowsForTask(int task_id)
        {
            lock (syncRoot)
            {
                List<IAppWindow> windows = new List<IAppWindow>();
                foreach (IAppWindow window in appWindows.Values)
                {
                    if (window.TaskID == task_id)
                    {
                        windows.Add(window);
                    }
                }
                IAppWindow[] wins = new IAppWindow[windows.Count];
                windows.CopyTo(wins);
                return wins;
            }
        }
        #endregion
        #region IAppWindowManager Members
        /// <summary>
        /// Callers hold syncRoot. It reverses RegisterWindow's steps and raises the closed
        /// notification, and does nothing when the id is already gone, so a window reported both
        /// disposed and closed is unregistered only once.
        /// </summary>
        private void unregisterWindow(IAppWindow window)
        {
            if (appWindows.ContainsKey(window.UniqueWindowId) == true)
            {
                ICoreAppWindow coreWindow = window as ICoreAppWindow;
                if (coreWindow != null)
                {
                    coreWindow.DetachFromClientSideDataModel();
                }

                window.DetachAppWindowEventListener(this);
                appWindows.Remove(window.UniqueWindowId);
                unregisterWindowFromRestrictedAreaManager(window);
                fireWindowManagerEvent(AppWindowManagerEventType.WindowClosed, window);
            }
        }

        #region IAppWindowManager Members
        public void SetReservedScreenPadding(int user_screen_index, Padding padding)
        {
            lock (syncRoot)
            {
                screenPaddings[user_screen_index] = padding;
                setReservedScreenPaddingToRestrictedAreaManager(user_screen_index, padding);
            }
        }

        /// <summary>
        /// A screen that never had padding set yields Padding.Empty.
        /// </summary>
        public Padding GetReservedScreenPadding(int user_screen_index)
        {
            lock (syncRoot)
            {
                if (screenPaddings.ContainsKey(user_screen_index))
                {
                    return screenPaddings[user_screen_index];
                }
                else
                {
                    return Padding.Empty;
                }

            }
        }
        #endregion

        private void onRegisteredWindowActivated(IAppWindow sender)
        {
            lock (syncRoot)
            {
                fireWindowManagerEvent(AppWindowManagerEventType.WindowActivated, sender);
            }
        }

        private void onRegisteredWindowCaptionChanged(IAppWindow sender)
        {
            lock (syncRoot)
            {
                fireWindowManagerEvent(AppWindowManagerEventType.WindowCaptionChanged, sender);
            }
        }

        private void onRegisteredWindowClosed(IAppWindow sender)
        {
            lock (syncRoot)
            {
                unregisterWindow(sender);
            }
        }
        #endregion


        public event AppWindowManagerEventHandler WindowManagerEvents;

        /// <summary>
        /// Each notification starts a new thread, so handlers do not run under syncRoot and cannot
        /// block the caller, but two notifications may reach handlers in either order.
        /// </summary>
        private void fireWindowManagerEvent(AppWindowManagerEventType eventType, IAppWindow window)
        {
            ThreadStart fire_ = delegate
            {
                this.fireWindowManagerEventActual(eventType, window);
            };
            Thread t = new Thread(new ThreadStart(fire_));
            t.Name = "AppWindowManager firing event";
            t.Start();
        }

        private void fireWindowManagerEventActual(AppWindowManagerEventType eventType, IAppWindow window)
        {
            if (WindowManagerEvents != null)
            {
                WindowManagerEvents(this, new AppWindowManagerEventArgs(eventType, window));
            }
        }

        /// <summary>
        /// Disposed and closed both lead to the same unregistration, which does nothing on the
        /// second call for the same window.
        /// </summary>
        public void HandleWindowDisposed(IAppWindow window)
        {
            GuiAction.DoWithoutBlocking(delegate
            {
                onRegisteredWindowClosed(window);
            });
        }

        public void HandleWindowClosed(IAppWindow window)
        {
            GuiAction.DoWithoutBlocking(delegate
            {
                onRegisteredWindowClosed(window);
            });
        }

        public void HandleWindowActivated(IAppWindow window)
        {
            GuiAction.DoWithoutBlocking(delegate
            {
                onRegisteredWindowActivated(window);
            });
        }

        public void HandleWindowCaptionChanged(IAppWindow window)
        {
            GuiAction.DoWithoutBlocking(delegate
            {
                onRegisteredWindowCaptionChanged(window);
            });
        }
    }
}
