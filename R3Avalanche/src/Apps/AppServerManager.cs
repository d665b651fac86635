/*
 * Hosts a set of app servers keyed by id and routes app commands and state changes between them
 * and connected listeners. Initialize registers one AppServer for each id the plugin reports and
 * subscribes to a shared storage object. It gives each server its own storage plus the shared one,
 * and folds each server behaviour's ProcessAppCommand into one multicast delegate, with an
 * optional external executor added after them. ProcessAppCommand invokes that chain under syncRoot
 * and collects the results in one holder, while state changes raised by servers are forwarded
 * under the same lock to listeners registered per login through Connect. Serialization keeps only
 * the server dictionary and the running flag, so delegates, storage and the plugin exist only
 * after Initialize runs.
 */
using R3.Avalanche.Apps;
using R3.Avalanche.Plugin;
using R3.Avalanche.Plugin.Loader;
using ObjectSynchronization;
using R3.Avalanche.Apps.Base;
using R3.Avalanche.SimVars;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace R3.Avalanche.Apps
{
    /// <summary>
    /// One instance serves all WCF calls, and ConcurrencyMode.Multiple lets those calls run in
    /// parallel with no synchronization context, so shared state here is guarded by locking
    /// syncRoot instead.
    /// </summary>
    [Serializable, ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class AppServerManager : MarshalByRefObjectPersistent, IAppServerManager, IAppServerManagerWCF, IReconnectibleService, ISerializable, IDeserializationCallback, ISponsor
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, IAppServer> appServers = new Dictionary<string, IAppServer>();
        /// <summary>
        /// Chain of AppCommandExecutor delegates, one per attached server behaviour plus the
        /// optional external executor; it is null until the first one is combined in, and Shutdown
        /// sets it back to null.
        /// </summary>
        private MulticastDelegate multicastCommandHandlerDelegate;
        private ISessionStateLookup sessionStateLookup;
        private bool isRunning = false;
        /// <summary>
        /// Listeners keyed by user login; the default constructor creates it, and the
        /// deserialization constructor chains to that constructor, so it is set after either kind
        /// of construction.
        /// </summary>
        private GenericDispatcher<IAppServerManagerListener> stateChangeTargets;
        private IPluginGroup plugin;
        /// <summary>
        /// Set by the shared storage change event and cleared each time
        /// HasStateChangedSinceLastCheck is read.
        /// </summary>
        private bool hashStateChanged = false;
        private PluginStorageManager sharedStorage;

        #region Serialization
        /// <summary>
        /// Chains to the default constructor so the dispatcher exists, then restores only the
        /// server dictionary and the running flag; the plugin, storages, delegate chain and session
        /// lookup stay unset until the SessionStateLookup setter and Initialize run.
        /// </summary>
        public AppServerManager(SerializationInfo original_info, StreamingContext context)
            : this()
        {
            lock (syncRoot)
            {
                ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(AppServerManager));
                // Any failure while reading or converting the stored bytes is treated like missing
                // data, so a corrupt or absent entry yields an empty dictionary instead of failing
                // construction.
                try
                {
                    byte[] bytes = (byte[])info.GetValue("AppServerManager_appServers", typeof(byte[]));
                    appServers = (Dictionary<string, IAppServer>)SerializeUtils.FromByteArray(bytes);
                }
                catch (Exception)
                {
                    appServers = null;
                }
                if (appServers == null)
                {
                    appServers = new Dictionary<string, IAppServer>();
                }

                isRunning = info.GetBoolean("AppServerManager_isRunning", true);
            }
        }

        /// <summary>
        /// Stores the dictionary as a byte array under the same key the deserialization constructor
        /// reads; the other fields are not written.
        /// </summary>
        public void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(AppServerManager));
            byte[] bytes = SerializeUtils.ToByteArray(appServers);
            info.AddValue("AppServerManager_appServers", bytes);
            info.AddValue("AppServerManager_isRunning", isRunning);
        }

        public void OnDeserialization(object sender)
        {
        }
        #endregion

        public AppServerManager()
        {
            initDispatcher();
        }

        /// <summary>
        /// SessionStateLookup must be set first, because the shared storage id is derived from its
        /// SessionId. Plugin server ids are registered before the loop, so new servers are
        /// initialised and attached together with deserialized ones. The external executor is
        /// combined last, so it runs after every server behaviour.
        /// </summary>
        public void Initialize(SharedObjectLocalRepository localRepository, IPluginGroup plugin, AppCommandExecutor externalAppCommandExecutor)
        {
            lock (syncRoot)
            {
                isRunning = true;
                this.plugin = plugin;



                registerAppServersProvidedByPluginIfNeeded(plugin);

                List<string> errorMessages;
                string syncId = SessionUtils.GetPluginSharedStorage(sessionStateLookup.SessionId);
                sharedStorage = (PluginStorageManager)localRepository.SubscribeToSyncObject(syncId, new PluginStorageManager.ConflictResolver(), SharedAccessProtection.ReadWrite, out errorMessages);
                sharedStorage.OnValueChanged += new Action(sharedStorage_OnValueChanged);

                // Subscription errors only trigger a debugger break; execution continues with
                // whatever object the repository returned.
                assertNoErrorMessages(errorMessages);


                // Initializing after we have registered the sub servers from the plugin and created the storage objects
                if (appServers != null)
                {
                    foreach (KeyValuePair<string, IAppServer> entry in appServers)
                    {
                        AppServer server = (AppServer)entry.Value;
                        // Each server's private storage id is built from "AS" plus its dictionary
                        // key, so the same key maps to the same storage id on every Initialize.
                        string server_sync_id = SessionUtils.GetLocalStorageSyncId("AS" + entry.Key);
                        PluginStorageManager subServerStorage = getPluginStorageForSubServer(localRepository, server_sync_id);
                        server.Initialise(this, subServerStorage, sharedStorage);
                        // attachAppServer skips a server whose AppServerBehaviour is null, so such
                        // a server still gets its storages but receives no commands and forwards
                        // no state changes.
                        attachAppServer(server);
                    }
                }

                if (externalAppCommandExecutor != null)
                {
                    this.multicastCommandHandlerDelegate = (MulticastDelegate)Delegate.Combine(this.multicastCommandHandlerDelegate, externalAppCommandExecutor);
                }
            }
        }

        private void sharedStorage_OnValueChanged()
        {
            hashStateChanged = true;
        }

        /// <summary>
        /// Reports errors only by breaking into the debugger; a null or empty list passes silently,
        /// and nothing is thrown in either case.
        /// </summary>
        private static void assertNoErrorMessages(List<string> errorMessages)
        {
            if (errorMessages != null && errorMessages.Count > 0)
            {
                Devel.DebuggerBreak();
            }
        }

        /// <summary>
        /// Reuses the existing sync object when the repository already knows the id; otherwise it
        /// registers a fresh, empty storage under that id.
        /// </summary>
        private static PluginStorageManager getPluginStorageForSubServer(SharedObjectLocalRepository localRepository, string syncId)
        {
            if (localRepository.HasSyncUniqueId(syncId))
            {
                List<string> errorMessages;
                PluginStorageManager toReturn = (PluginStorageManager)localRepository.SubscribeToSyncObject(syncId, new PluginStorageManager.ConflictResolver(), SharedAccessProtection.ReadWrite, out errorMessages);
                assertNoErrorMessages(errorMessages);
                return toReturn;
            }

            PluginStorageManager newPluginStorage = new PluginStorageManager();
            localRepository.RegisterSyncObject(syncId, newPluginStorage, new PluginStorageManager.ConflictResolver());
            return newPluginStorage;
        }

        /// <summary>
        /// Must follow Initialize, since sharedStorage is dereferenced here. Clearing the delegate
        /// chain first makes ProcessAppCommand return null for commands that arrive while servers
        /// shut down. Setting isRunning to false makes Renewal stop renewing sponsored leases.
        /// </summary>
        public void Shutdown()
        {
            multicastCommandHandlerDelegate = null;

            // A newly built delegate can unhook the handler because delegate removal matches on
            // target and method.
            sharedStorage.OnValueChanged -= new Action(sharedStorage_OnValueChanged);

            foreach (IAppServer server in appServers.Values)
            {
                ((AppServer)server).Shutdown();
            }

            isRunning = false;
        }

        public byte[] ProcessAppCommand(AppCommand command)
        {
            lock (syncRoot)
            {
                return doProcessAppCommand(command);
            }
        }

        /// <summary>
        /// The callback channel of the current WCF call becomes the listener for this login;
        /// addStateChangeListener throws when that callback is null.
        /// </summary>
        public void Connect(string userLogin)
        {
            IAppServerManagerListener initial_target = ServerSideWcfProxyToClient.GetCallback<IAppServerManagerListener>(null);
            addAppStateChangeListener(initial_target, userLogin);
        }

        public void Disconnect(string userLogin)
        {
            this.removeAppStateChangeListener(userLogin);
        }

        public ISessionStateLookup SessionStateLookup
        {
            get
            {
                return sessionStateLookup;
            }
            set
            {
                this.sessionStateLookup = value;
            }
        }

        private void registerAppServersProvidedByPluginIfNeeded(IPluginGroup plugin)
        {
            string[] supported_app_servers = plugin.SupportedAppServerIds;
            if (supported_app_servers != null)
            {
                foreach (string server_id in supported_app_servers)
                {
                    this.registerAppServerIfNeeded(server_id);
                }
            }
        }

        /// <summary>
        /// Returns true only when the handler chain produced a non-null raw result, so it reports
        /// false when no handlers are attached.
        /// </summary>
        public bool ExecutePluginCommand(PluginCommandEffect effect)
        {
            AppCommand command = effect.Command;
            byte[] bytes = this.ProcessAppCommand(command);
            return (bytes != null);
        }

        /// <summary>
        /// Servers are asked in dictionary order. The first server whose call returns true decides
        /// the answer through its is_evaluatable output, and false comes back when no server claims
        /// the condition or there are no servers.
        /// </summary>
        public bool EvaluatePluginEffectCondition(string[] all_target_users, string test_user, PluginConditionEffect condition)
        {
            lock (syncRoot)
            {
                foreach (IAppServer server in appServers.Values)
                {
                    bool is_evaluatable;
                    if (((AppServer)server).EvaluatePluginEffectCondition(all_target_users, test_user, condition, out is_evaluatable))
                    {
                        return is_evaluatable;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Depends on the plugin field set by Initialize. For behaviours hosted in another
        /// AppDomain, this manager becomes the lease sponsor, so their remoting lease is renewed
        /// through Renewal while isRunning is true.
        /// </summary>
        public IAppServerBehaviour CreateAppServer(string appSubserverId)
        {
            IAppServerBehaviour behaviourInterface = plugin.CreateAppServer(appSubserverId);
            HostedAppServerBehaviourInAppDomain hosted = behaviourInterface as HostedAppServerBehaviourInAppDomain;
            if (hosted != null)
            {
                hosted.Sponsor = this;
            }
            return behaviourInterface;
        }

        /// <summary>
        /// Each handler is invoked separately from the invocation list, so one failing handler does
        /// not stop the rest. An exception inside a handler arrives wrapped in
        /// TargetInvocationException and becomes a failure result carrying the inner message. Any
        /// other exception, such as an argument mismatch from DynamicInvoke, is only logged.
        /// </summary>
        private byte[] doProcessAppCommand(AppCommand command)
        {
            if (multicastCommandHandlerDelegate != null)
            {
                AppCommandResultsHolder results = new AppCommandResultsHolder();
                foreach (Delegate handler in multicastCommandHandlerDelegate.GetInvocationList())
                {
                    try
                    {
                        handler.DynamicInvoke(command, results);
                    }
                    catch (TargetInvocationException ex)
                    {
                        Devel.DebugWriteException(string.Format("Target threw an exception: {0}", ex.Message), ex.InnerException);
                        AppCommandFailureResult result = new AppCommandFailureResult(ex.InnerException.Message);
                        results.Result = result;
                    }
                    catch (Exception ex)
                    {
                        Devel.CriticalWriteException(ex);
                    }
                }
                return results.RawResult;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Existing entries, including deserialized ones, are kept, so an id the plugin reports
        /// again is not replaced by a new AppServer.
        /// </summary>
        private void registerAppServerIfNeeded(string server_id)
        {
            if (!this.appServers.ContainsKey(server_id))
            {
                AppServer app = new AppServer(server_id);
                this.appServers[server_id] = app;
            }
        }

        private void attachAppServer(IAppServer server)
        {
            IAppServerBehaviour behaviourInterface = server.AppServerBehaviour;
            if (behaviourInterface == null)
            {
                return;
            }

            // Behaviours receive commands in the order their servers were attached.
            this.multicastCommandHandlerDelegate = (MulticastDelegate)Delegate.Combine(this.multicastCommandHandlerDelegate, new AppCommandExecutor(behaviourInterface.ProcessAppCommand));

            server.OnStateChangeFired += handleIncomingStateChange;
        }

        private void unregisterSubServer(IAppServer server)
        {
            IAppServerBehaviour behaviourInterface = server.AppServerBehaviour;
            if (behaviourInterface == null)
            {
                return;
            }

            server.OnStateChangeFired -= handleIncomingStateChange;

            // Delegate.Remove matches on target and method, so a freshly built AppCommandExecutor
            // removes the one combined in attachAppServer.
            this.multicastCommandHandlerDelegate = (MulticastDelegate)Delegate.Remove(this.multicastCommandHandlerDelegate, new AppCommandExecutor(behaviourInterface.ProcessAppCommand));
        }

        /// <summary>
        /// Takes syncRoot so the listener set cannot change while a change is being broadcast.
        /// </summary>
        internal void handleIncomingStateChange(AppStateChange change)
        {
            lock (syncRoot)
            {
                this.fireAppStateChange(change);
            }
        }

        private void fireAppStateChange(AppStateChange change)
        {
            stateChangeTargets.ForEach(delegate(IAppServerManagerListener target)
            {
                target.HandleAppStateChanged(change);
            });
        }

        private void addAppStateChangeListener(IAppServerManagerListener target, string login)
        {
            lock (syncRoot)
            {
                addStateChangeListener(target, login);
            }
        }

        private void removeAppStateChangeListener(string login)
        {
            lock (syncRoot)
            {
                removeStateChangeListener(login);
            }
        }

        private void initDispatcher()
        {
            this.stateChangeTargets = new GenericDispatcher<IAppServerManagerListener>();
        }

        private void addStateChangeListener(IAppServerManagerListener change_target, string login)
        {
            if (change_target == null)
            {
                // Rejecting null here keeps a null target out of the dispatcher, where
                // fireAppStateChange would call it.
                throw new Exception("App change target is null");
            }
            this.stateChangeTargets.AddListener(login, change_target);
        }

        private void removeStateChangeListener(string login)
        {
            this.stateChangeTargets.RemoveListener(login);
        }

        /// <summary>
        /// Reading this property resets the manager's own flag, so two reads with no change in
        /// between return true and then false. The |= operator does not short-circuit, so every
        /// server's property is read even after one returns true.
        /// </summary>
        public bool HasStateChangedSinceLastCheck
        {
            get
            {
                lock (syncRoot)
                {
                    bool anyChanged = hashStateChanged;

                    foreach (IAppServer server in this.appServers.Values)
                    {
                        anyChanged |= server.HasStateChangedSinceLastCheck;
                    }

                    hashStateChanged = false;
                    return anyChanged;
                }
            }
        }

        public InfoTreeNodeCollection AssessableStateInfo
        {
            get
            {
                lock (syncRoot)
                {
                    InfoTreeNodeCollection coll = new InfoTreeNodeCollection();
                    foreach (IAppServer server in this.appServers.Values)
                    {
                        IAppServerBehaviour behaviourInterface = server.AppServerBehaviour;
                        if (behaviourInterface != null)
                        {
                            InfoTreeNodeCollection server_infos = behaviourInterface.GetAssessableStateInfo();
                            if (server_infos != null)
                            {
                                foreach (InfoTreeNode node in server_infos)
                                {
                                    coll.Add(node);
                                }
                            }
                        }
                    }
                    // Returns null rather than an empty collection when no server contributed
                    // nodes.
                    return (coll.Count > 0 ? coll : null);
                }
            }
        }

        #region Lifetime services
        /// <summary>
        /// ISponsor callback for the leases of sponsored hosted behaviours: it returns zero once
        /// the manager is not running, which ends renewal, and otherwise returns the default
        /// renewal period.
        /// </summary>
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            if (!isRunning)
            {
                return TimeSpan.Zero;
            }
            return SponsoredMarshalByRefObject.DEFAULT_RENEWAL;
        }
        #endregion
    }
}
