/*
 * Hosts one running plugin app as a task: it connects the plugin's behaviour object to the
 * simulation model, the server manager, the simulated OS and the window managers. StartTask opens
 * the behaviour's main window, starts the behaviour and reports an app-start interaction. While
 * the task runs, every window it opens is tracked in myWindows, registered with
 * appClientSystem.WindowManager and subscribed to the shared state-change delegate. StopTask stops
 * the behaviour, closes and unregisters the windows, raises OnTaskClosed and reports an app-stop
 * interaction. The one-way isStopped flag blocks most outgoing calls once stopping has begun, and
 * calls that touch the GUI are marshalled through syncInvoker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceModel;

using  R3.Avalanche.Utils;
using  R3.Avalanche.Types;
using  R3.Avalanche.Core;
using  R3.Avalanche.Plugin;
using  R3.Avalanche.Plugin.Loader;
using R3.Avalanche.SimVars;
using R3.Avalanche.Client;
using R3.Avalanche.Plugin.Plugin;



namespace R3.Avalanche.Apps
{
    /// <summary>
    /// WCF callbacks are not posted to a synchronization context and may run at the same time, so
    /// any code that touches forms is routed explicitly through GuiThreadInvoker with syncInvoker.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AppClient : SponsoredMarshalByRefObject, IInternalWindowedAppClientCapabilities, IInternalAppClientCapabilities, IWindowedAppClientCapabilities,
        IAppClient,
        IAppTask,
        IAppServerManagerListener,
        IReconnectibleClient,
        IAppWindowEventListener
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public AppClient()
            : base()
        {
            // The task id stays -1 until TaskID is assigned; the value is copied onto the main
            // window whenever MainWindow is read or TaskID is set.
            taskId = -1;
            // Windows are keyed by UniqueWindowId, so two window objects that share an id count as
            // one entry.
            myWindows = new Dictionary<string, IAppWindow>();
        }

        
        #region IAppClientCapabilities Members

        /// <summary>
        /// Reads clientModel, so ClientModel must be set before this or any other login-based
        /// member is used.
        /// </summary>
        public string UniqueClientId { get { return clientModel.CurrentLogin; } }

        public void NotifyConnectedToService(Type serviceType) { }

        #endregion

        #region ICoreClientSide Members

        /// <summary>
        /// Gets or sets the client model.
        /// </summary>
        /// <value>The client model.</value>
        public IClientModel ClientModel
        {
            get { return clientModel; }
            set { clientModel = value; }
        }

        /// <summary>
        /// Gets or sets the session model.
        /// </summary>
        /// <value>The session model.</value>
        public IClientSideSimulationModel SimulationModel
        {
            get { return simulationModel; }
            set { simulationModel = value; }
        }

        /// <summary>
        /// Gets or sets the sync invoker used for thread safe two-way communication.
        /// </summary>
        /// <value>The sync invoker.</value>
        public ISynchronizeInvoke SyncInvoker
        {
            get { return syncInvoker; }
            set { syncInvoker = value; }
        }

        #endregion

        #region IAppContext Members

        /// <summary>
        /// Builds a new StartMenuDetails from the current supported-app list on each read.
        /// </summary>
        public StartMenuDetails StartMenuDetails { get { return new StartMenuDetails(SupportedAppDetails); } }

        /// <summary>
        /// Gets the user login name.
        /// </summary>
        /// <value>The user login name.</value>
        public string UserLogin { get { return clientModel.CurrentLogin; } }

        /// <summary>
        /// Gets the people involved with this session.
        /// </summary>
        /// <value>The people involved with this session.</value>
        public Set<string> PeopleInvolved
        {
            get
            {
                // Copies the model's people list into a new set on every read, so duplicate logins
                // collapse and callers cannot change the model through the result.
                return new Set<string>(simulationModel.GetPeopleInvolved().ToStringList());
            }
        }

        public DateTime ScenarioTime { get { return simulationModel.ScenarioTime; } }

        public AppDetails[] SupportedAppDetails { get { return appClientSystem.PluginGroup.SupportedAppClients; } }

        #endregion

        /// <summary>
        /// Gets or sets the behaviour plugin for this task.
        /// </summary>
        /// <value>The app client behaviour.</value>
        public IAppClientBehaviour AppClientBehaviour
        {
            get
            {
                return appClientBehaviour;
            }
            set
            {
                // Null is rejected here, but onTaskStopping clears the field directly, so after
                // StopTask the behaviour is null even though this setter never allowed it.
                if (value == null)
                {
                    throw new ArgumentException("The AppBehaviour must not be null.");
                }

                appClientBehaviour = value;
            }
        }

        public IAppWindow MainWindow
        {
            get
            {
                // Callers get an ArgumentException, not a null, when no behaviour has been set.
                if (appClientBehaviour == null)
                {
                    throw new ArgumentException("appClientBehaviour is null");
                }

                // WindowHolderTask skips the validation, so for that subclass the getter may
                // return a null main window.
                if (!(this is WindowHolderTask))
                {
                    if (appClientBehaviour.MainWindow == null)
                    {
                        throw new ArgumentException("MainWindow must not be null or error occurred when retrieving main window.");
                    }

                    if (string.IsNullOrEmpty(appClientBehaviour.MainWindow.UniqueWindowId))
                    {
                        throw new ArgumentException("Main window id is empty.");
                    }
                }

                // Reads the behaviour's window again on every access and caches it; the cache is
                // what handleWindowClosed and the TaskID setter use.
                mainWindow = appClientBehaviour.MainWindow;

                if (mainWindow != null)
                {
                    // Keeps the window's task id in step with the task's, for example the -1
                    // default if TaskID has not been set yet.
                    mainWindow.TaskID = taskId;
                }

                return mainWindow;
            }
        }

        /// <summary>
        /// Defaults to -1 from the constructor and is the id under which openWindowActual registers
        /// windows.
        /// </summary>
        private int taskId;
        private string taskName;
        private IClientModel clientModel;
        private IClientSideSimulationModel simulationModel;
        private IAppServerManagerWCF serverManager;
        private IAppClientSystem appClientSystem;
        private ISimulatedOsStateLookup simOS;
        private IAppWindowManager windowManager;
        private ISimulationCapabilities simulationCapabilities;
        /// <summary>
        /// Cache filled only by the MainWindow getter; it stays null until that getter has run at
        /// least once.
        /// </summary>
        private IAppWindow mainWindow;
        private Dictionary<string, IAppWindow> myWindows;
        /// <summary>
        /// Multicast delegate made of the HandleAppStateChanged method of each window registered
        /// through openWindowActual, and unhooked again in unregisterWindow.
        /// </summary>
        private AppStateChangeHandler windowStateChangeHandlers;
        private ISynchronizeInvoke syncInvoker;
        private IAppClientBehaviour appClientBehaviour;
        AppDetails appDetails;
        /// <summary>
        /// Set once by StopTask and never cleared, so a stopped AppClient cannot be restarted.
        /// </summary>
        private bool isStopped = false;
        private IPluginStorage localStorage;
        private IPluginStorage sharedStorage;


        #region ITask Members

        /// <summary>
        /// Sets this task as paused or not paused.
        /// </summary>
        /// <param name="isNowPaused"></param>
        public void SetPaused(bool isNowPaused)
        {
            // True pauses and returns at once; false resumes.
            if (isNowPaused)
            {
                PauseTask();
                return;
            }

            ResumeTask();
        }

        /// <summary>
        /// Gets or sets the task id.
        /// </summary>
        /// <value>The task id.</value>
        public int TaskID
        {
            get
            {
                return this.taskId;
            }
            set
            {
                taskId = value;

                // The main window only gets the new id if MainWindow has already been read;
                // otherwise the getter stamps it later.
                if (mainWindow != null)
                {
                    mainWindow.TaskID = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the task name.
        /// </summary>
        /// <value>The task name.</value>
        public string TaskName
        {
            get
            {
                return this.taskName;
            }
            set
            {
                this.taskName = value;
            }
        }

        /// <summary>
        /// Gets session state lookup.
        /// </summary>
        /// <value>Session state lookup.</value>
        public ISessionStateLookup SessionStateLookUp
        {
            // The simulation model is also the session state lookup, so this is null until
            // SimulationModel is set.
            get { return this.simulationModel; }
        }

        #endregion

        /// <summary>
        /// Gets or set the app client system loader that created this instance.
        /// </summary>
        /// <value>App client system loader.</value>
        public IAppClientSystem AppClientSystem
        {
            get { return appClientSystem; }
            set { appClientSystem = value; }
        }


        #region IClientAppContext Members

        public void HandleIncomingGift(IGiftData gift, ref bool is_plugin_handled)
        {
            // Without a behaviour the gift is ignored and is_plugin_handled is left as the caller
            // passed it.
            if (appClientBehaviour == null)
            {
                return;
            }

            if (gift is EmailData)
            {
                EmailData send = (EmailData)gift;

                // The simulation-side email fields are copied into the plugin-facing EmailDetails
                // before handing off; any gift type other than email or text message is ignored.
                EmailDetails pluginDetails = new EmailDetails(send.SessionTime, send.From, send.To, send.Subject, send.Cc, send.Bcc, send.Body);

                appClientBehaviour.HandleIncomingEmail(pluginDetails, ref is_plugin_handled);
            }
            else if (gift is TextMessageData)
            {
                TextMessageData message = (TextMessageData)gift;
                // Text messages carry only time, sender, recipients and text; no cc, bcc or
                // subject.
                TextMessageDetails details = new TextMessageDetails(message.SessionTime, message.From, message.To, message.MessageText);

                appClientBehaviour.HandleIncomingTextMessage(details, ref is_plugin_handled);
            }
        }

        public void HandlePhoneStateChanged(CallDetails details, PhoneState state)
        {
            // Phone state changes that arrive after StopTask has cleared the behaviour are dropped
            // quietly.
            if (appClientBehaviour != null)
            {
                appClientBehaviour.HandlePhoneStateChanged(details, state);
            }
        }

        /// <summary>
        /// Gets or sets the 'simulated operating system' state lookup.
        /// </summary>
        /// <value>The 'simulated operating system' state lookup.</value>
        public ISimulatedOsStateLookup SimulatedOS
        {
            get { return simOS; }
            set { simOS = value; }
        }

        /// <summary>
        /// Gets or sets the 'window manager'.
        /// </summary>
        /// <value>The 'window manager'.</value>
        public IAppWindowManager WindowManager
        {
            get { return windowManager; }
            set { windowManager = value; }
        }

        /// <summary>
        /// Gets or sets the 'simulation capabilities'.
        /// </summary>
        /// <value>The 'simulation capabilities'.</value>
        public ISimulationCapabilities SimulationCapabilities
        {
            get { return simulationCapabilities; }
            set { simulationCapabilities = value; }
        }

        /// <summary>
        /// Used by sendUserInteraction to stamp the username on each queued interaction.
        /// </summary>
        [Browsable(false), DefaultValue(null)]
        protected string userName { get { return clientModel.CurrentLogin; } }

        /// <summary>
        /// Gets or sets the app server.
        /// </summary>
        /// <value>The app server.</value>
        [Browsable(false)]
        public IAppServerManagerWCF ServerManager
        {
            get
            {
                return serverManager;
            }
            set
            {
                serverManager = value;
            }
        }

        #endregion


        #region IAppClientTask Members

        /// <summary>
        /// Starts this task.
        /// </summary>
        public void StartTask()
        {
            // Open 'Main Window'
            IAppWindow window = MainWindow;
            // Reading MainWindow may throw if the behaviour or its main window is missing, and
            // then nothing after this runs.
            if (window != null)
            {
                // Goes through OpenWindow, so the window is registered and shown on the GUI
                // thread, and nothing happens if the task is already stopped.
                OpenWindow(window);
            }

            // The behaviour starts after its main window has been opened.
            onTaskStarted();

            // No start interaction is reported for window-holder tasks or while the model is
            // rebuilding state for a rejoin, so replayed apps are not logged twice.
            if (!(this is WindowHolderTask) && !(simulationModel.IsPerformingRejoinSetup))
            {
                AppInteraction interaction = AppInteraction.CreateNewStartAppInteraction(clientModel.CurrentLogin, appDetails.AppMenuName);
                simulationCapabilities.SubmitUserEvent(interaction);
            }
        }

        /// <summary>
        /// Stops this task.
        /// </summary>
        public void StopTask()
        {
            // Repeated calls return here, so StopTask is safe to reach again from a window-close
            // callback.
            if (isStopped)
            {
                return;
            }

            // The flag is set before anything else, so if closing a window calls back into
            // handleWindowClosed for the main window, the nested StopTask returns at once and
            // queued interaction sends are dropped.
            isStopped = true;

            // The behaviour is stopped and released before its windows are closed.
            onTaskStopping();


            // Works from a snapshot because unregisterWindow removes entries from myWindows during
            // the loop.
            List<IAppWindow> collection = new List<IAppWindow>(myWindows.Values);

            // Windows are unregistered starting from the last one in the snapshot.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                IAppWindow window = collection[i];
                unregisterWindow(window);
            }

            ServerManager = null;

            // OnTaskClosed fires after all windows are gone and the server manager is cleared.
            fireTaskClosedEvent();

            // The stop interaction is skipped during system shutdown and for window-holder tasks.
            if (!(this is WindowHolderTask) && !(appClientSystem.IsShuttingDown))
            {
                AppInteraction interaction = AppInteraction.CreateNewStopAppInteraction(clientModel.CurrentLogin, appDetails.AppMenuName);
                simulationCapabilities.SubmitUserEvent(interaction);
            }
        }

        // IAppServerManagerListener

        public void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
        {
            // Copies the window list first so a window can close itself in response without
            // disturbing the loop.
            List<IAppWindow> toBeHandled = new List<IAppWindow>(myWindows.Values);

            for (int i = toBeHandled.Count - 1; i >= 0; i--)
            {
                IAppWindow window = toBeHandled[i];
                window.HandleShuttingDownWarning(proximity);
            }
        }

        public event EventHandler OnTaskClosed;


        #region Private Members

        private void fireTaskClosedEvent()
        {
            // Raised with null event args, so handlers must not expect an EventArgs instance.
            if (OnTaskClosed != null) OnTaskClosed(this, null);
        }

        #endregion






        #endregion



        #region IAppClientContext Members

        /// <summary>
        /// Handles the main window closed event.
        /// </summary>
        private void handleMainWindowClosed()
        {
            // Closing the main window ends the whole task.
            StopTask();
        }


        #endregion

        #region IAppClientContext Members

        /// <summary>
        /// Handles the event raised when the app state changes.
        /// </summary>
        /// <param name="change">The state change.</param>
        public void HandleAppStateChanged(AppStateChange change)
        {
            // The behaviour sees the change first, then every registered window through the
            // combined delegate.
            handleAppStateChanged(change);

            // Fire the window change event
            if (windowStateChangeHandlers != null)
            {
                windowStateChangeHandlers(change);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the app details.
        /// </summary>
        /// <value>The app details.</value>
        [Browsable(false)]
        public AppDetails AppDetails
        {
            get
            {
                return appDetails;
            }
            set
            {
                appDetails = value;
            }
        }


        #region Private members

        #region ITask Members

        public void PauseTask()
        {
            // Uses a snapshot so the loop stays valid if a window reacts to pausing by closing.
            List<IAppWindow> windowsSnapshot = new List<IAppWindow>(myWindows.Values);

            foreach (IAppWindow window in windowsSnapshot)
            {
                // Each window is minimized before it is told to pause.
                window.WindowState = FormWindowState.Minimized;
                window.SetPaused(true);
            }

            // The behaviour is paused after its windows.
            if (appClientBehaviour != null) appClientBehaviour.Pause();
        }

        #endregion

        public void ResumeTask()
        {
            // Resuming only unpauses; windows minimized by PauseTask stay minimized.
            List<IAppWindow> windowsSnapshot = new List<IAppWindow>(myWindows.Values);

            foreach (IAppWindow window in windowsSnapshot)
            {
                window.SetPaused(false);
            }

            if (appClientBehaviour != null) appClientBehaviour.Resume();
        }

        public void Dispose()
        {
        }

        public void ExecutePluginCommand(PluginCommandEffect effect)
        {
            // Exceptions from the behaviour are logged and shown to the user rather than passed to
            // the caller.
            try
            {
                appClientBehaviour.ExecutePluginCommand(effect.Command);
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
                Utilities.ShowError(e.Message);
            }
        }

        private void onTaskStarted()
        {
            // No null check here, because StartTask has already read MainWindow, which throws when
            // there is no behaviour.
            appClientBehaviour.Start();
        }

        private void onTaskStopping()
        {
            if (appClientBehaviour != null)
            {
                appClientBehaviour.Stop();
                // Dropping the reference makes the null-checked handlers ignore any events that
                // arrive after stopping.
                appClientBehaviour = null;
            }
        }

        private void handleAppStateChanged(AppStateChange change)
        {
            // Null-safe because the behaviour is cleared during StopTask.
            if (appClientBehaviour != null) appClientBehaviour.HandleAppStateChanged(change);
        }


        /// <summary>
        /// Tells an app task to log a 'user interaction' of some sort
        /// taking place using this app. (While the app was living in the real world.)
        /// </summary>
        /// <param name="synopsis">User action synopsis</param>
        /// <param name="significance">The significance of the action.</param>
        public void LogUserInteraction(string synopsis, ActionSignificance significance)
        {
            // Builds the same AppInteraction as LogApplicationActivity; the two differ only in
            // name.
            SendInternalUserInteraction(new AppInteraction(synopsis, significance));
        }

        /// <summary>
        /// Tells an app task to log a 'user interaction' of some sort
        /// taking place using this app. (While the app was living in the real world.)
        /// </summary>
        /// <param name="synopsis">The user action synopsis</param>
        /// <param name="details">The action's details</param>
        /// <param name="significance">The significance of the action.</param>
        public void LogUserInteraction(string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            SendInternalUserInteraction(new AppInteraction(synopsis, details, significance));
        }

        /// <summary>
        /// Tells an app task to log an 'application activity' of some sort
        /// taking place using this app. (While the app was living in the real world.)
        /// </summary>
        /// <param name="synopsis">User action synopsis</param>
        /// <param name="significance">The significance of the action.</param>
        public void LogApplicationActivity(string synopsis, ActionSignificance significance)
        {
            // Goes through the same path as LogUserInteraction, so the server receives an
            // identical interaction type.
            SendInternalUserInteraction(new AppInteraction(synopsis, significance));
        }

        /// <summary>
        /// Tells an app task to log an 'application activity' of some sort
        /// taking place using this app. (While the app was living in the real world.)
        /// </summary>
        /// <param name="synopsis">The user action synopsis</param>
        /// <param name="details">The action's details</param>
        /// <param name="significance">The significance of the action.</param>
        public void LogApplicationActivity(string synopsis, Dictionary<string, object> details, ActionSignificance significance)
        {
            SendInternalUserInteraction(new AppInteraction(synopsis, details, significance));
        }

        /// <summary>
        /// Sends an app interaction to the server using the app's unique id as the app name.
        /// </summary>
        /// <param name="interaction">The interaction.</param>
        public void SendInternalUserInteraction(IAppInteraction interaction)
        {
            // Labels the interaction with this task's own AppDetails.
            sendUserInteraction(appDetails, interaction);
        }

        /// <summary>
        /// Sends an app interaction to the server using the indicated app name.
        /// </summary>
        /// <param name="appDetails">The app.</param>
        /// <param name="interaction">The interaction.</param>
        public void SendInternalUserInteraction(AppDetails appDetails, IAppInteraction interaction)
        {
            // Lets a caller report an interaction under another app's details.
            sendUserInteraction(appDetails, interaction);
        }

        /// <summary>
        /// Submits the interaction to the server in a non-blocking background thread.
        /// </summary>
        /// <param name="appDetails"></param>
        /// <param name="interaction">The interaction.</param>
        private void sendUserInteraction(AppDetails appDetails, IAppInteraction interaction)
        {
            // Runs on a thread-pool thread so the caller never waits on the server.
            ThreadPoolInvoker.Queue(delegate
            {
                // Checked when the work runs, not when it was queued, so interactions queued just
                // before StopTask are dropped.
                if (isStopped) return;
                interaction.Username = userName;
                interaction.AppName = appDetails.AppName;
                // StartTime is the session time at execution, which can be later than the moment
                // the interaction was logged.
                interaction.StartTime = simulationModel.SessionTime;

                simulationCapabilities.SubmitUserEvent(interaction);
            });
        }

        /// <summary>
        /// Pops up a dialog asking the user what their intentions are, submitting
        /// a simple user interaction based on the answer.
        /// </summary>
        /// <param name="action"></param>
        public void AskIntentionsAndSubmitInteraction(string action)
        {
            // Uses ActionSignificance.CompletlyTrained when the caller gives no significance.
            AskIntentionsAndSubmitInteraction(action, ActionSignificance.CompletlyTrained);
        }

        /// <summary>
        /// Pops up a dialog asking the user what their intentions are, submitting
        /// a simple user interaction based on the answer.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="significance"></param>
        public void AskIntentionsAndSubmitInteraction(string action, ActionSignificance significance)
        {
            if (isStopped)
            {
                return;
            }

            String intentions = "";

            // Only an OK result is logged; cancelling the dialog submits nothing.
            if (AskIntentionsDialog.Show(appDetails.AppMenuName, action, ref intentions) == DialogResult.OK)
            {
                // For action "Delete file" and input "tidy up", the logged synopsis is: Delete
                // file: intentions were "tidy up".
                LogUserInteraction(String.Format("{0}: intentions were \"{1}\"", action, intentions), significance);
            }
        }

        /// <summary>
        /// Returns null once the task is stopped; otherwise sends the command tagged as coming from
        /// the application.
        /// </summary>
        public IAppCommandResult SendAppCommandFromThisApp(AppCommand appCommand)
        {
            if (isStopped)
            {
                return null;
            }

            return sendAppCommandFromUser(appCommand, AppCommandSource.Application);
        }

        /// <summary>
        /// Same as SendAppCommandFromThisApp but tagged as coming from the user.
        /// </summary>
        public IAppCommandResult SendAppCommandFromUser(AppCommand appCommand)
        {
            if (isStopped)
            {
                return null;
            }

            return sendAppCommandFromUser(appCommand, AppCommandSource.User);
        }

        /// <summary>
        /// Returns the server's raw serialized reply rather than a deserialized result.
        /// </summary>
        public byte[] SendAppCommandFromThisAppCore(AppCommand appCommand)
        {
            if (isStopped)
            {
                return null;
            }

            return sendAppCommandCore(appCommand, AppCommandSource.Application);
        }

        /// <summary>
        /// Raw-bytes variant of SendAppCommandFromUser.
        /// </summary>
        public byte[] SendAppCommandFromUserCore(AppCommand appCommand)
        {
            if (isStopped)
            {
                return null;
            }

            return sendAppCommandCore(appCommand, AppCommandSource.User);
        }


        private IAppCommandResult sendAppCommandFromUser(AppCommand appCommand, AppCommandSource source)
        {
            // The reply bytes are deserialized, and the as-cast yields null if the object is not
            // an IAppCommandResult.
            return SerializeUtils.FromByteArray(sendAppCommandCore(appCommand, source)) as IAppCommandResult;
        }

        private byte[] sendAppCommandCore(AppCommand appCommand, AppCommandSource source)
        {
            try
            {
                // The server manager is called synchronously, so the calling thread blocks until
                // the reply arrives.
                return serverManager.ProcessAppCommand(appCommand);
            }
            catch (NetworkDownException)
            {
            }
            // A NetworkDownException is absorbed and reported to callers as a null reply; other
            // exceptions propagate.
            return null;
        }

        public void ShowDialog(IAppWindow window, IAppWindow parent, Action<IAppWindow> callback)
        {
            // The parent is checked first, so a null window with an invisible parent reports the
            // parent error.
            if (parent == null || !parent.Visible)
            {
                throw new ArgumentException("Parent must be visible.");
            }

            if (window == null)
            {
                throw new ArgumentException("Window can't be null.");
            }

            Form win = tryToGetRawForm(window);
            Form p = tryToGetRawForm(parent);
            // Both windows must resolve to a real Form, either directly or through an
            // AppDomain-hosted wrapper.
            if (win == null || p == null)
            {
                Devel.DebuggerBreak();
                throw new ArgumentException(String.Format("Fatal error: Can't retrieve window with type {0} as type Form.", window.GetType()));
            }

            // The dialog window is tracked and registered without being shown or positioned; the
            // modal helper displays it.
            openWindowActual(window, false);

            FormUtils.ShowModalDialog(win, p, delegate(Form form)
            {
                // The callback receives the original IAppWindow wrapper, not the raw Form passed
                // to the modal helper.
                rawFormCallback(window, callback);
            });
        }

        private static void rawFormCallback(IAppWindow originalWrapper, Action<IAppWindow> callback)
        {
            if (callback != null)
            {
                callback(originalWrapper);
            }
        }

        private static Form tryToGetRawForm(IAppWindow window)
        {
            // AppDomain-hosted windows are unwrapped to their remote form; otherwise the window
            // counts only if it is itself a Form, and null is returned if not.
            HostedAppWindowInAppDomain wrapper = window as HostedAppWindowInAppDomain;
            if (wrapper != null)
            {
                return wrapper.RemoteForm;
            }
            return window as Form;
        }


        public void OpenWindow(IAppWindow window)
        {
            OpenWindow(window, true);
        }

        public void OpenWindow(IAppWindow window, bool showWindowImmediately)
        {
            if (isStopped)
            {
                return;
            }

            // Marshals onto the GUI thread through syncInvoker, since WCF callbacks may arrive on
            // other threads.
            GuiThreadInvoker<IAppWindow, bool>.CallSafely(syncInvoker, openWindowActual, window, showWindowImmediately);
        }

        private void openWindowActual(IAppWindow window, bool showWindowImmediately)
        {
            // Checked again because the marshalled call can run after StopTask has begun.
            if (isStopped)
            {
                return;
            }

            if (window == null) return;

            // Add this window
            string windowId = window.UniqueWindowId;
            // If the id is already present, the first window stored under it is kept.
            if (!myWindows.ContainsKey(windowId))
            {
                myWindows[windowId] = window;
            }

            // Setup runs only for windows the system window manager does not yet know, so
            // reopening a registered window just shows it again.
            if (!appClientSystem.WindowManager.IsWindowRegistered(window))
            {
                // The window joins the state-change fan-out before it is started.
                windowStateChangeHandlers += window.HandleAppStateChanged;

                ICoreAppWindow coreWindow = window as ICoreAppWindow;
                if (coreWindow != null)
                {
                    // Core windows get a back-reference to this task so they can call its
                    // capabilities.
                    coreWindow.AppClient = this;
                }

                window.Start();
                window.AttachAppWindowEventListener(this);
                // The window is registered under the current taskId, which is still -1 if TaskID
                // was never assigned.
                appClientSystem.WindowManager.RegisterWindow(taskId, window);
            }

            if (showWindowImmediately)
            {
                showWindow(window);
                window.MakeActiveAndVisible();
            }

            // A window opened while the simulated OS is paused starts paused, to match PauseTask.
            if (simOS.IsPaused)
            {
                window.SetPaused(true);
            }
        }

        private void showWindow(IAppWindow window)
        {
            // Windows that do not resolve to a Form are shown without being repositioned.
            Form form = tryToGetInternalForm(window);
            if (form == null)
            {
                return;
            }

            ScreenPositioningStyle style = window.PreferredScreenPosition;

            if (style == ScreenPositioningStyle.Manual)
            {
                return;
            }

            // Keeps the preferred monitor inside the valid range; with 2 monitors, a preference of
            // 3 becomes 1 and -1 becomes 0.
            int sanitizedMonitorIndex = MathUtils.ClipToRange(window.PreferredMonitor, 0, DisplayManager.MonitorCount - 1);

            // First works out where the style would place the form, then clips it to the usable
            // area so it cannot cover reserved screen edges.
            Rectangle possiblyIllegalBounds = ScreenUtils.GetMonitorBounds(form, sanitizedMonitorIndex, style);
            Rectangle legalBounds = GetValidBoundsForScreenIndex(sanitizedMonitorIndex);

            Rectangle legalWindowBounds = ScreenUtils.ClipBound(possiblyIllegalBounds, legalBounds);

            window.SetBounds(legalWindowBounds.Left, legalWindowBounds.Top, legalWindowBounds.Width, legalWindowBounds.Height);
        }

        public Rectangle GetValidBoundsForScreenIndex(int user_screen_index)
        {
            // Usable area is the screen's bounds shrunk by the padding that the WindowManager
            // property reserves for that screen.
            Padding reserved_padding = windowManager.GetReservedScreenPadding(user_screen_index);
            return GraphicsUtils.ApplyPadding(DisplayManager.GetUserScreen(user_screen_index).Bounds, reserved_padding);
        }

        /// <summary>
        /// Unlike tryToGetRawForm, it falls back to a direct Form cast when an AppDomain wrapper
        /// has no remote form.
        /// </summary>
        private Form tryToGetInternalForm(IAppWindow window)
        {
            Form form = null;
            HostedAppWindowInAppDomain adWindow = window as HostedAppWindowInAppDomain;
            if (adWindow != null)
            {
                form = adWindow.RemoteForm;
            }

            if (form == null)
            {
                form = window as Form;
            }

            return form;
        }

        private void handleWindowClosed(IAppWindow window)
        {
            if (window != null)
            {
                // Runs for every closed window, even one that was never tracked; unregisterWindow
                // ignores unknown ids.
                unregisterWindow(window);

                // Matched by id against the cached main window, so this check does nothing if
                // MainWindow was never read.
                if (mainWindow != null && (window.UniqueWindowId == mainWindow.UniqueWindowId))
                {
                    // This window was the 'main' one for
                    //  this task, so we need to shut everything down now.
                    handleMainWindowClosed();
                }
            }
        }

        private void unregisterWindow(IAppWindow window)
        {
            // Windows this task does not track are ignored, so repeated close and dispose
            // notifications for one window are harmless.
            if (myWindows.ContainsKey(window.UniqueWindowId))
            {
                myWindows.Remove(window.UniqueWindowId);

                // Teardown happens only if the system window manager still holds the window.
                if (appClientSystem.WindowManager.IsWindowRegistered(window))
                {
                    appClientSystem.WindowManager.UnregisterWindow(window);

                    try
                    {
                        // A failing Stop is logged so the delegate unhook, listener detach and
                        // Close still happen.
                        window.Stop();
                    }
                    catch (Exception e)
                    {
                        Devel.CriticalWriteException(e);
                    }

                    windowStateChangeHandlers -= window.HandleAppStateChanged;
                    window.DetachAppWindowEventListener(this);
                    // Closing may raise close or dispose events again; by then the window is gone
                    // from myWindows, so they do nothing.
                    window.Close();
                }
            }
        }

        public UserInfo GetUserInfo(string login)
        {
            RealPersonContact contact = simulationModel.GetContactFromLogin(login);

            // Returns null when no contact matches the login.
            return contact != null ? new UserInfo(contact.Login, contact.FirstName, contact.LastName, contact.RolesToString) : null;
        }

        public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText)
        {
            // This overload passes null cc and bcc.
            GuiThreadInvoker.CallSafely(syncInvoker, () => openNewEmailComposeWindow(recipients, subject, bodyText, null, null));
        }

        public void OpenNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText, string cc, string bcc)
        {
            GuiThreadInvoker.CallSafely(syncInvoker, () => openNewEmailComposeWindow(recipients, subject, bodyText, cc, bcc));
        }

        private void openNewEmailComposeWindow(CommunicationContactInfo[] recipients, string subject, string bodyText, string cc, string bcc)
        {
            if (isStopped)
            {
                return;
            }
            // Recipient descriptors are turned into contacts on the GUI thread just before the
            // request is handed to the simulation.
            EmailComposeRequest request = new EmailComposeRequest(createContacts(recipients), subject, bodyText, cc, bcc);
            appClientSystem.SimulationCapabilities.HandleEmailComposeRequested(this, request);
        }

        public void OpenNewTextMessageComposeWindow(CommunicationContactInfo[] recipients, string messageText)
        {
            GuiThreadInvoker.CallSafely(syncInvoker, () => openNewTextMessageComposeWindow(recipients, messageText));
        }

        private void openNewTextMessageComposeWindow(CommunicationContactInfo[] recipients, string messageText)
        {
            if (isStopped)
            {
                return;
            }

            TextMessageComposeRequest request = new TextMessageComposeRequest(createContacts(recipients), messageText);
            appClientSystem.SimulationCapabilities.HandleTextMessageComposeRequested(this, request);
        }

        private ICommunicationContact[] createContacts(CommunicationContactInfo[] recipients)
        {
            // Null recipients stay null instead of becoming an empty array.
            if (recipients == null)
            {
                return null;
            }

            List<ICommunicationContact> lst = new List<ICommunicationContact>();

            for (int i = 0; i < recipients.Length; ++i)
            {
                ICommunicationContact contact = createContact(recipients[i]);
                // Only non-null contacts are kept, so the result can be shorter than the input.
                if (contact != null)
                {
                    lst.Add(contact);
                }
            }

            return lst.ToArray();
        }

        private ICommunicationContact createContact(CommunicationContactInfo info)
        {
            ICommunicationContact contact = null;

            // Looks up real or robot people in the scenario contact book by name; any other
            // contact type goes straight to the fallback.
            switch (info.ContactType)
            {
                case CommunicationContactInfo.CommunicationContactType.RealPerson:
                    contact = simulationModel.ContactBook.FindRealPerson(info.Name);
                    break;

                case CommunicationContactInfo.CommunicationContactType.RobotPerson:
                    contact = simulationModel.ContactBook.FindRobotPerson(info.Name);
                    break;
            }

            if (contact == null)
            {
                // A name that cannot be resolved becomes a proposed user-specified contact rather
                // than being dropped.
                contact = UserSpecifiedContact.NewProposedContact(info.Name);
            }

            return contact;
        }

        public void RequestPhoneCallDial(CommunicationContactInfo recipient)
        {
            GuiThreadInvoker.CallSafely(syncInvoker, () => requestPhoneCallDial(recipient));
        }

        public DialogResult MessageBoxShow(string text, string caption)
        {
            return Utilities.MessageBoxShow(text, caption);
        }

        public DialogResult MessageBoxShow(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return Utilities.MessageBoxShow(text, caption, buttons, icon, defaultButton);
        }


        private void requestPhoneCallDial(CommunicationContactInfo recipient)
        {
            if (isStopped)
            {
                return;
            }

            PhoneCallDialRequest request;

            ICommunicationContact contact = createContact(recipient);

            // Real people get a real-person dial request; robot and proposed contacts go through
            // the fake-person path.
            if (contact is RealPersonContact)
            {
                request = PhoneCallDialRequest.CreateForRealPerson((RealPersonContact)contact);
            }
            else
            {
                request = PhoneCallDialRequest.CreateForFakePerson(contact);
            }

            appClientSystem.SimulationCapabilities.HandlePhoneCallRequested(this, request);
        }

        public void StartApp(AppDetails appDetails)
        {
            // Starting another app is marshalled to the GUI thread and passed to the system's task
            // starter.
            GuiThreadInvoker.CallSafely(syncInvoker, delegate { startApp(appDetails); });
        }

        public IPhoneController PhoneController { get { return simulationModel.PhoneController; } }

        private void startApp(AppDetails appDetails)
        {
            if (isStopped)
            {
                return;
            }

            appClientSystem.TaskStarter.StartApp(appDetails);
        }

        #region IAppWindowEventListener Members

        /// <summary>
        /// Dispose and close are handled the same way, so whichever arrives first does the
        /// teardown.
        /// </summary>
        public void HandleWindowDisposed(IAppWindow window)
        {
            handleWindowClosed(window);
        }

        public void HandleWindowClosed(IAppWindow window)
        {
            handleWindowClosed(window);
        }

        /// <summary>
        /// Activation and caption changes need no handling here.
        /// </summary>
        public void HandleWindowActivated(IAppWindow window)
        {
        }

        public void HandleWindowCaptionChanged(IAppWindow window)
        {
        }

        #endregion

        #region IAppClientCapabilities Members

        public IBrowserCapabilities OpenBrowserWindow(string startupURL)
        {
            // Opens the URL in a new browser window with no owning context.
            return appClientSystem.OpenNewBrowserWindow(null, startupURL);
        }

        public IBrowserCapabilities OpenProcedureDocument(string procedureName)
        {
            // An empty name shows an error and returns null instead of opening a browser.
            if (string.IsNullOrEmpty(procedureName))
            {
                Utilities.ShowError(string.Format("You can not open empty procedure."));
                return null;
            }

            // Only documents listed in the current scenario's features can be opened.
            ProcedureDocumentSummary procedure = getProcedure(procedureName);
            if (procedure == null)
            {
                Utilities.ShowError(string.Format("The procedure document named '{0}' is not available in this scenario", procedureName));
                return null;
            }

            return appClientSystem.OpenNewBrowserWindow(null, procedure.DocumentUrl);
        }

        private ProcedureDocumentSummary getProcedure(string procedureName)
        {
            // We are doing case insensitive comparison

            procedureName = procedureName.ToLower();

            // Comparison is case-insensitive, so "Evacuation" matches a document named
            // "EVACUATION"; the first match in list order wins.
            foreach (ProcedureDocumentSummary item in simulationModel.ScenarioDetails.Features.ProcedureDocumentsAvailable)
            {
                if (item.DocumentName.ToLower() == procedureName)
                {
                    return item;
                }
            }

            return null;
        }

        #endregion

        public IPluginStorage SharedStorage
        {
            get
            {
                return sharedStorage;
            }
            set
            {
                sharedStorage = value;
            }
        }

        public IPluginStorage LocalStorage
        {
            get
            {
                return localStorage;
            }
            set
            {
                localStorage = value;
            }
        }

        /// <summary>
        /// The storage lookup is done by the app client system, not by this task.
        /// </summary>
        public IInternalPluginStorage GetLocalStorageForAppDetails(AppDetails details)
        {
            return appClientSystem.GetLocalStorageForAppDetails(details);
        }

        #endregion
    }
}
