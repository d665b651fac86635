/*
 * Runs the client-side apps of a session. Windows apps are built from plugins or from a built-in
 * fallback, and URLs open in browser windows; each one is wrapped in an AppClient task that is
 * registered with the task manager. The server, simulation and client-model references, and
 * incoming gifts, phone changes, plugin commands and app state changes, are forwarded to the
 * running tasks. StartSystem must run before apps start or domain mappings arrive, because it
 * creates the window holder task and both web server maps, and StopSystem tears them down again.
 * Plugin storage subscriptions are cached per sync id. Local web servers are started per plugin
 * DLL or per folder and can be mapped back from root URL to domain name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.VisualStudio.WebHost;
using R3.Avalanche.Apps.Base;
using R3.Avalanche.Client;
using R3.Avalanche.Core;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using R3.Avalanche.Plugin.Plugin;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Windows;
using FormWindowState = System.Windows.Forms.FormWindowState;
using ISynchronizeInvoke = System.ComponentModel.ISynchronizeInvoke;
using WebServer = Microsoft.VisualStudio.WebHost.Server;


namespace R3.Avalanche.Apps
{
	/// <summary>
	/// This is the local manager.
	/// </summary>
	[Serializable]
	[System.ServiceModel.CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
	public class AppClientSystem : MarshalByRefObject, IAppClientSystem, IAppServerManagerListener, IReconnectibleClient, IAppTaskStarter, ISponsor
	{
		/// <summary>
		/// Keyed by the lowercased plugin DLL path, so lookups must lowercase the same way; it is
		/// null until StartSystem creates it.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, LocalWebServerData> localWebserverPerDllPath;

		/// <summary>
		/// Keyed by the file system path exactly as the domain mapping gives it, with no case or
		/// separator normalisation.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, LocalWebServerData> localWebserverPerFileSystemPath;

		/// <summary>
		/// Reads through clientModel, so ClientModel must be set before this is used.
		/// </summary>
		public string UniqueClientId
		{
			get { return clientModel.CurrentLogin; }
		}

		public void NotifyConnectedToService(Type serviceType)
		{
		}

		public event StartAppResultsHandler OnStartAppResultAvailable;

		/// <summary>
		/// Serialises Windows app starts against app state broadcasts, so a task cannot be
		/// registered while the running-task list is being walked here.
		/// </summary>
		private readonly object syncRoot = new object();

		readonly IAppTaskManager taskManager;

		readonly AppWindowManager windowManager;

		WindowHolderTask windowHolderTask;
		readonly ISynchronizeInvoke syncInvoker;

		ISimulatedOsStateLookup simOS;

		IAppServerManagerWCF serverManager;

		ISimulationCapabilities simulationCapabilities;

		IClientModel clientModel;

		IClientSideSimulationModel simulationModel;

		IPluginGroup pluginGroup;

		/// <summary>
		/// One storage manager per sync id, so repeated lookups reuse a single subscription instead
		/// of subscribing again.
		/// </summary>
		Dictionary<string, PluginStorageManager> cachedPluginStorage = new Dictionary<string, PluginStorageManager>();

		/// <summary>
		/// Set by StopSystem; once true, Renewal stops extending remoting leases.
		/// </summary>
		bool isShuttingDown = false;

		public AppClientSystem(ISynchronizeInvoke syncInvoker)
		{
			this.syncInvoker = syncInvoker;
			taskManager = new AppTaskManager();
			windowManager = new AppWindowManager();

			// Registers this object as the window manager's lease sponsor, so its Renewal decides
			// how long those leases last.
			windowManager.Sponsor = this;
		}

		/// <summary>
		/// Lease times can only be changed while the lease is still in the Initial state, so later
		/// calls return the lease untouched.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			var lease = (ILease)base.InitializeLifetimeService();
			if(lease.CurrentState == LeaseState.Initial)
			{
				lease.InitialLeaseTime = SponsoredMarshalByRefObject.LONG_DEFAULT_RENEWAL;
				lease.RenewOnCallTime = SponsoredMarshalByRefObject.LONG_DEFAULT_RENEWAL;
			}
			return lease;
		}

		public ISimulatedOsStateLookup SimulatedOS
		{
			get { return simOS; }
			set { simOS = value; }
		}

		private const int STARTING_WEB_SERVER_PORT = 10000;

		/// <summary>
		/// Static and only ever incremented, so every attempt by any LocalWebServerData in the
		/// process uses up a port number, even a failed one.
		/// </summary>
		private static int nextTryPort = STARTING_WEB_SERVER_PORT;

		public void ExecutePluginCommand(PluginCommandEffect effect)
		{
			// Every running task receives the command, whether or not it is an IAppClient.
			foreach(IAppTask task in taskManager.RunningTasks)
			{
				task.ExecutePluginCommand(effect);
			}
		}

		/// <summary>
		/// Offers the gift to each IAppClient in turn and stops at the first one that handles it;
		/// if none does, the caller's isPluginHandled keeps its incoming value.
		/// </summary>
		public void HandleIncomingGift(IGiftData gift, ref bool isPluginHandled)
		{
			foreach(IAppTask task in taskManager.RunningTasks)
			{
				var app = task as IAppClient;
				if(app != null)
				{
					var pluginHandled = false;
					app.HandleIncomingGift(gift, ref pluginHandled);
					if(pluginHandled)
					{
						isPluginHandled = true;
						break;
					}
				}
			}
		}

		public void HandlePhoneStateChanged(CallDetails details, PhoneState state)
		{
			foreach(IAppTask task in taskManager.RunningTasks)
			{
				var app = task as IAppClient;
				if(app != null)
				{
					app.HandlePhoneStateChanged(details, state);
				}
			}
		}

		public IBrowserCapabilities OpenNewBrowserWindow(WebBrowser parentBrowserWindow, string startupURL)
		{
			IBrowserCapabilities returnValue = null;
			// Builds the window on the GUI thread and returns its capabilities through the
			// captured variable; unlike URL starts, the window is not maximised.
			GuiAction.Do(() => { returnValue = startNewBrowser(parentBrowserWindow, startupURL, false); });
			return returnValue;
		}

		#region local storage & caching 

		public IInternalPluginStorage GetLocalStorageForAppDetails(AppDetails details)
		{
			// The sync id comes from the app details, so apps whose details give the same id share
			// one cached storage.
			string storageSyncId = CustomizationHub.GetPluginStorageSyncIdForAppDetails(details);
			return getPluginStorage(storageSyncId);			
		}
		#endregion

		public IAppServerManagerWCF ServerManager
		{
			get { return serverManager; }
			// Pushing the value to running IAppClient tasks keeps already-started apps current;
			// apps started later get it in loadAppClientBehaviour.
			set
			{
				serverManager = value;

				foreach(var task in taskManager.RunningTasks)
				{
					if(task is IAppClient)
					{
						(task as IAppClient).ServerManager = serverManager;
					}
				}
			}
		}

		public ISimulationCapabilities SimulationCapabilities
		{
			get { return simulationCapabilities; }
			set
			{
				simulationCapabilities = value;
				foreach(var task in taskManager.RunningTasks)
				{
					if(task is IAppClient)
					{
						(task as IAppClient).SimulationCapabilities = simulationCapabilities;
					}
				}
			}
		}

		public IClientModel ClientModel
		{
			get { return clientModel; }
			set
			{
				clientModel = value;
				foreach(var task in taskManager.RunningTasks)
				{
					if(task is IAppClient)
					{
						(task as IAppClient).ClientModel = clientModel;
					}
				}
			}
		}

		public IClientSideSimulationModel SimulationModel
		{
			get { return simulationModel; }
			set
			{
				simulationModel = value;
				foreach(var task in taskManager.RunningTasks)
				{
					var client = task as IAppClient;
					if(client != null)
					{
						client.SimulationModel = simulationModel;
					}
				}
			}
		}

		/// <summary>
		/// Not forwarded to tasks; it must be set before loadWindowsApp, TryToStartApp or a browser
		/// window is used.
		/// </summary>
		public IPluginGroup PluginGroup
		{
			get { return pluginGroup; }
			set { pluginGroup = value; }
		}

		public bool IsShuttingDown
		{
			get { return isShuttingDown; }
		}

		/// <summary>
		/// The window holder task copies simOS when it starts, so SimulatedOS must be set before
		/// this call for the holder to see it.
		/// </summary>
		public void StartSystem()
		{
			windowManager.Start();
			startWindowHolderTask();
			localWebserverPerDllPath = new Dictionary<string, LocalWebServerData>();
			localWebserverPerFileSystemPath = new Dictionary<string, LocalWebServerData>();
		}

		/// <summary>
		/// Collects a web app behaviour for each supported web app of every plugin whose custom DLL
		/// exists on disk, recording that DLL's directory with it; the list goes into the window
		/// even if it is empty.
		/// </summary>
		private void initNewBrowserAppWindow(BrowserAppWindow window)
		{
			List<WebAppClientBehaviourData> behaviourList = new List<WebAppClientBehaviourData>();

			foreach(IInternalAvalanchePlugin plugin in pluginGroup.PluginClasses)
			{
				try
				{
					var path = plugin.CustomDllLocation;
					if(!string.IsNullOrEmpty(path) && File.Exists(path))
					{
						var directory = new FileInfo(path).Directory.FullName;

						// Collapsing the details into a dictionary keyed by AppName means each app
						// name gets at most one web app client per plugin.
						foreach(var details in plugin.SupportedWebAppDetails.ConvertToDictionary(d => d.AppName, d => d).Values)
						{
							var webAppClient = plugin.CreateWebAppClient(details.AppName);
							var hostedWebAppClient = webAppClient as HostedWebAppClientBehaviourInAppDomain;
							if(hostedWebAppClient != null)
							{
								hostedWebAppClient.Sponsor = this;
							}
							if(webAppClient != null)
							{
								var webAppData = new WebAppClientBehaviourData(webAppClient, directory, details);
								behaviourList.Add(webAppData);
							}
						}
					}
				}
				catch(Exception ex)
				{
					// An error in one plugin is logged and skipped, so the other plugins still
					// contribute behaviours.
					Devel.CriticalWriteException(ex);
				}
			}

			window.Initialise(this, behaviourList);
		}

		private void startWindowHolderTask()
		{
			windowHolderTask = new WindowHolderTask();
			windowHolderTask.AppClientSystem = this;
			windowHolderTask.SimulatedOS = simOS;
			windowHolderTask.WindowManager = windowManager;
			windowHolderTask.TaskID = int.MinValue;
			windowHolderTask.TaskName = "Plugin Window Holder";
			windowHolderTask.SyncInvoker = syncInvoker;
			windowHolderTask.StartTask();
		}

		/// <summary>
		/// Assumes StartSystem ran, since the maps it created are used here. The flag is set first
		/// so lease renewals stop during teardown; tasks shut down before the window holder and
		/// window manager, and web servers are stopped before their maps are cleared.
		/// </summary>
		public void StopSystem()
		{
			isShuttingDown = true;
			taskManager.ShutdownAllTasks();
			stopWindowHolderTask();
			windowManager.Stop();
			localWebserverPerDllPath.Values.Foreach(webserver_data => webserver_data.Dispose());
			localWebserverPerFileSystemPath.Values.Foreach(webserver_data => webserver_data.Dispose());
			pluginGroup.ClearAllDisposedObject();
			localWebserverPerFileSystemPath.Clear();
			localWebserverPerDllPath.Clear();
			GC.Collect();
		}

		private void stopWindowHolderTask()
		{
			windowHolderTask.StopTask();
		}

		public void HandleShuttingDownWarning(ExerciseEndingProximity proximity)
		{
			taskManager.HandleShuttingDownWarning(proximity);
		}

		/// <summary>
		/// A failure to create the app is logged and kept as the inner exception of
		/// AppNotAvailableException rather than thrown directly.
		/// </summary>
		protected void loadWindowsApp(string appName)
		{
			assertCustomizationExists();
			bool useLocalPluginStorage = true;
			Exception loadingException = null;
			AppDetails appDetails = null;
			IAppClientBehaviour behaviour = null;

			try
			{
				behaviour = pluginGroup.CreateAppClient(appName);
				var hostedAppClient = behaviour as HostedAppClientBehaviourInAppDomain;
				if(hostedAppClient != null)
				{
					hostedAppClient.Sponsor = this;
				}
				appDetails = pluginGroup.GetAppDetailsFor(appName);
			}
			catch(Exception ex)
			{
				loadingException = ex;
				Devel.CriticalWriteException(ex);
				behaviour = null;
				appDetails = null;
			}

			// The "MyApplications" app falls back to a built-in client and constant details when
			// the plugin group cannot provide them, and never gets local plugin storage.
			if(appName == "MyApplications")
			{
				if(behaviour == null)
				{
					behaviour = new MyApplicationsClient();
				}
				if(appDetails == null)
				{
					appDetails = ClientConstants.APP_DETAILS_FOR_MY_APPLICATIONS;
				}
				useLocalPluginStorage = false;
			}

			if(behaviour == null || appDetails == null)
			{
				throw new AppNotAvailableException(appName, loadingException);
			}

			loadAppClientBehaviour(behaviour, appDetails, useLocalPluginStorage);
		}

		/// <summary>
		/// A null behaviour does nothing. The behaviour is initialised before StartTask, and the
		/// task is registered only after it started; any exception along the way becomes an
		/// AppStartException, so a failed app is never registered.
		/// </summary>
		private void loadAppClientBehaviour(IAppClientBehaviour appBehaviour, AppDetails appDetails, bool needPluginStorage)
		{
			if(appBehaviour != null)
			{
				try
				{
					var client = new AppClient();
					client.SyncInvoker = syncInvoker;
					client.ServerManager = serverManager;
					client.SimulationCapabilities = simulationCapabilities;
					client.AppClientSystem = this;
					client.ClientModel = clientModel;
					client.SimulationModel = simulationModel;
					client.WindowManager = windowManager;
					client.SimulatedOS = simOS;
					client.AppDetails = appDetails;
					client.TaskName = appDetails.AppName;
					client.AppClientBehaviour = appBehaviour;
					// Shared storage is keyed by the session id, so SimulationModel must be set
					// before any app starts.
					client.SharedStorage = getPluginStorage(SessionUtils.GetPluginSharedStorage(simulationModel.SessionId));
					if(needPluginStorage)
					{
						client.LocalStorage = GetLocalStorageForAppDetails(appDetails);
					}
					appBehaviour.Initialise(client);
					client.StartTask();
					taskManager.RegisterTask(client);
				}
				catch(Exception ex)
				{
					throw new AppStartException(appDetails.AppName, "Error starting application", ex);
				}
			}
		}

		/// <summary>
		/// Only non-null subscriptions are cached, so a failed subscription is tried again on the
		/// next call.
		/// </summary>
		private PluginStorageManager getPluginStorage(string syncId)
		{
			if(cachedPluginStorage.ContainsKey(syncId))
			{
				return cachedPluginStorage[syncId];
			}
			List<string> errorMessages;
			PluginStorageManager storageManager = (PluginStorageManager)simulationModel.SharedObjects.SubscribeToSyncObject(syncId, new PluginStorageManager.ConflictResolver(), ObjectSynchronization.SharedAccessProtection.ReadWrite, out errorMessages);
			// Error messages only break into the debugger and don't stop the call, so the storage
			// manager is returned as it is.
			assertNoErrorMessages(errorMessages);

			if(storageManager != null) cachedPluginStorage[syncId] = storageManager;

			return storageManager;
		}

		private void assertNoErrorMessages(List<string> errorMessages)
		{
			if(errorMessages != null && errorMessages.Count > 0)
			{
				Devel.DebuggerBreak();
			}
		}

		private void assertCustomizationExists()
		{
			if(pluginGroup == null)
			{
				throw new Exception("Company customization not yet attached!");
			}
		}

		protected static void shutdownApp(IAppTask task)
		{
			if(task != null)
			{
				task.StopTask();
			}
		}

		/// <summary>
		/// An unknown name or a task with no main window is ignored without error.
		/// </summary>
		protected void makeAppVisible(string appName)
		{
			IAppTask task = taskManager.GetTaskByName(appName);
			if(task != null)
			{
				var window = task.MainWindow;
				if(window != null)
				{
					window.MakeActiveAndVisible();
				}
			}
		}

		/// <summary>
		/// Windows apps are addressed by name and URL apps by startup URL; any other startup type
		/// throws.
		/// </summary>
		public void StartApp(AppDetails details)
		{
			string detailsString;
			switch(details.StartupType)
			{
				case AppStartUpType.Windows:
					detailsString = details.AppName;
					break;
				case AppStartUpType.URL:
					detailsString = details.StartupURL;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			StartApp(details.StartupType, detailsString);
		}

		public void StartApp(AppStartUpType startupType, string details)
		{
			switch(startupType)
			{
				case AppStartUpType.Windows:
					startAppWindowsApp(details);
					break;

				case AppStartUpType.URL:
					startNewBrowser(null, details, true);
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Throws AppStartException when no details match; failures inside StartApp propagate
		/// unchanged.
		/// </summary>
		public void TryToStartApp(string appName, string preferredMenuName)
		{
			var details = tryToFindAppDetailsForAppName(appName, preferredMenuName);
			if(details != null)
			{
				StartApp(details);
			}
			else
			{
				throw new AppStartException(appName, string.Format("Application with name {0} couldn't be found.", appName));
			}
		}

		/// <summary>
		/// Returns null when the plugin group offers no app clients; the out count from
		/// GetAppDetails is discarded.
		/// </summary>
		private AppDetails tryToFindAppDetailsForAppName(string appName, string preferredMenuName)
		{
			var appClientDetails = pluginGroup.SupportedAppClients;
			if(appClientDetails != null)
			{
				int _;
				return SimFileUtils.GetAppDetails(appClientDetails, appName, preferredMenuName, out _);
			}
			return null;
		}

		/// <summary>
		/// The window itself serves as the app behaviour, using its own AppDetails and no local
		/// storage, and it browses only after its task has started and been registered.
		/// </summary>
		private IBrowserCapabilities startNewBrowser(WebBrowser parentBrowserWindow, string startUpURL, bool startMaximized)
		{
			BrowserAppWindow window = new BrowserAppWindow();
			window.ParentBrowserWindow = parentBrowserWindow;

			if(startMaximized)
			{
				window.WindowState = FormWindowState.Maximized;
			}
			initNewBrowserAppWindow(window);
			loadAppClientBehaviour(window, window.AppDetails, false);

			window.Browse(startUpURL);
			return window.BrowserCapabilities;
		}

		/// <summary>
		/// Paused sessions throw directly and raise no event. Network and start failures become
		/// StartFailed with their inner exception, and unavailable apps become NotAvailable with no
		/// exception. Any other exception propagates and skips the event, and the result is queued
		/// to the thread pool only after the lock is released.
		/// </summary>
		private void startAppWindowsApp(string appName)
		{
			StartAppResult result;
			Exception failureException = null;
			lock(syncRoot)
			{
				if(simulationModel.SessionState == SessionState.Paused)
				{
					throw new AppStartException(appName, "This exercise is currently paused. Please try again later.");
				}

				try
				{
					var taskRunning = taskManager.IsTaskRunning(appName);
					if(!taskRunning)
					{
						loadWindowsApp(appName);
						result = StartAppResult.StartSucceeded;
					}
					else
					{
						makeAppVisible(appName);
						result = StartAppResult.AlreadyRunning;
					}
				}
				catch(NetworkDownException ex)
				{
					failureException = ex.InnerException;
					result = StartAppResult.StartFailed;
				}
				catch(AppNotAvailableException)
				{
					result = StartAppResult.NotAvailable;
				}
				catch(AppStartException ex)
				{
					failureException = ex.InnerException;
					result = StartAppResult.StartFailed;
				}
			}
			if(OnStartAppResultAvailable != null)
			{
				ThreadPoolInvoker<string, StartAppResult, Exception>.Queue(fireStartAppResult, appName, result, failureException);
			}
		}

		void fireStartAppResult(string appName, StartAppResult appStartResult, Exception failureException)
		{
			// Checked again because handlers may be removed between queuing and running.
			if(OnStartAppResultAvailable != null)
			{
				OnStartAppResultAvailable(appName, appStartResult, failureException);
			}
		}

		public IAppTaskManager TaskManager
		{
			get { return taskManager; }
		}

		public IAppWindowManager WindowManager
		{
			get { return windowManager; }
		}

		public IAppTaskStarter TaskStarter
		{
			get { return this; }
		}

		/// <summary>
		/// A virtual content folder gets one server per plugin DLL, serving the www folder beside
		/// it, so a second registration from the same DLL reuses the first server and its domain
		/// name. A local folder gets one server per path. Other mapping types are ignored.
		/// </summary>
		public void HandleDomainMappingRegistered(AppClient client, string domainName, DomainMapping domainMapping, IWebAppClientBehaviour webAppClientBehaviour)
		{
			if(domainMapping.DomainMappingType == DomainMappingType.MapToVirtualContentFolder)
			{
				// The cast assumes the behaviour is hosted in an AppDomain; for example
				// "C:\Plugins\Chat.dll" becomes the key "c:\plugins\chat.dll" and serves
				// "c:\plugins\www".
				var dllPath = ((HostedWebAppClientBehaviourInAppDomain)webAppClientBehaviour).AvalanchePlugin.DllPath.ToLower();

				if(!localWebserverPerDllPath.ContainsKey(dllPath))
				{
					var physicalDirectory = Path.Combine(new FileInfo(dllPath).DirectoryName, "www");
					FileUtils.EnsureDirectoryExists(physicalDirectory);

					localWebserverPerDllPath[dllPath] = new LocalWebServerData(physicalDirectory, domainName);
				}
				return;
			}
			if(domainMapping.DomainMappingType == DomainMappingType.MapToLocalFileSystemFolder)
			{
				var fileSystemPath = domainMapping.FileSystemPath;

				if(!localWebserverPerFileSystemPath.ContainsKey(fileSystemPath))
				{
					FileUtils.EnsureDirectoryExists(fileSystemPath);

					localWebserverPerFileSystemPath[fileSystemPath] = new LocalWebServerData(fileSystemPath, domainName);
				}
			}
		}

		/// <summary>
		/// Owns one started local web server together with the domain name it was first registered
		/// for.
		/// </summary>
		private class LocalWebServerData : IDisposable
		{
			public string DomainName { get; private set; }
			WebServer virtualServer;
			public string rootURL;

			public LocalWebServerData(string physicalDirectory, string domainName)
			{
				DomainName = domainName;
				// bind to all ports until we don't get errors anymore
				while(true)
				{
					try
					{
						// Ports are tried upward from the shared counter: if the first server gets
						// 10000, the next tries 10001, and if that throws SocketException it moves
						// on to 10002. Only SocketException is retried; anything else propagates
						// out of the constructor.
						virtualServer = new WebServer(nextTryPort++, "/", physicalDirectory);
						virtualServer.Start();
						break;
					}
					catch(System.Net.Sockets.SocketException)
					{
						continue;
					}
				}
				rootURL = virtualServer.RootUrl;
			}

			public string RootURL
			{
				get { return this.rootURL; }
			}

			/// <summary>
			/// Stops the server and drops it, so the object cannot be reused afterwards.
			/// </summary>
			public void Dispose()
			{
				virtualServer.Stop();
				virtualServer = null;
			}
		}

		public string GetRootURLFor(IWebAppClientBehaviour webAppClientBehaviour)
		{
			// Lowercases the DLL path the same way as registration; returns null when no server
			// was started for that DLL.
			var dllPath = ((HostedWebAppClientBehaviourInAppDomain)webAppClientBehaviour).AvalanchePlugin.DllPath.ToLower();
			if(localWebserverPerDllPath.ContainsKey(dllPath))
			{
				return localWebserverPerDllPath[dllPath].RootURL;
			}
			return null;
		}

		public string GetRootURLForFileSystem(string fileSystemPath)
		{
			// Needs the exact path string used at registration; returns null otherwise.
			if(localWebserverPerFileSystemPath.ContainsKey(fileSystemPath))
			{
				return localWebserverPerFileSystemPath[fileSystemPath].RootURL;
			}
			return null;
		}

		public string GetDomainForRootURL(string rootURL)
		{
			foreach(var dllPath2WebserverData in localWebserverPerDllPath)
			{
				var it = dllPath2WebserverData.Value;
				if(String.Equals(it.RootURL.TrimEnd(new[] { '/' }), rootURL.TrimEnd(new[] { '/' }), StringComparison.InvariantCultureIgnoreCase))
				{
					return it.DomainName;
				}
			}
			foreach(var dllPath2WebserverData in localWebserverPerFileSystemPath)
			{
				var it = dllPath2WebserverData.Value;
				if(String.Equals(it.RootURL.TrimEnd(new[] { '/' }), rootURL.TrimEnd(new[] { '/' }), StringComparison.InvariantCultureIgnoreCase))
				{
					return it.DomainName;
				}
			}
			return null;
		}


		#region ISponsor implementation

		public TimeSpan Renewal(ILease lease)
		{
			// A zero renewal during shutdown lets sponsored leases expire, so remoted objects can
			// be collected.
			if(isShuttingDown) return TimeSpan.Zero;

			return SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
		}

		#endregion

		public void HandleAppStateChanged(AppStateChange change)
		{
			// A null task list counts as empty, and each IAppClient is notified through its own
			// sync invoker, cast to its listener interface so the change goes to the client's own
			// handler.
			lock(syncRoot)
			{
				foreach(var task in taskManager.RunningTasks ?? new IAppTask[0])
				{
					var app_client = task as IAppClient;
					if(app_client != null)
					{
						GuiThreadInvoker.Invoke(app_client.SyncInvoker, () => ((IAppServerManagerListener)app_client).HandleAppStateChanged(change));
					}
				}
			}
		}
	}
}
