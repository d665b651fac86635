/*
 * Coordinates a cloud of server agents and capability services: it hosts itself over WCF for node
 * and consumer clients, keeps state through NHibernate sessions, and runs periodic daemon tasks.
 * Platform providers and custom factories must be registered first. Initialise then builds the
 * instance-manager registry from the providers, opens storage, starts the licensor and WCF,
 * initialises every instance manager and starts every capability manager. Single-instance work
 * (task queue, capability atomic actions, instance-manager maintenance) is scheduled only when
 * atomic actions are managed, and each run first checks that this instance holds the licence.
 * Server-agent callbacks are forwarded to a database-backed provider created during Initialise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.Cloud.CloudComponents;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud
{
    /// <summary>
    /// One service object answers all WCF calls and several may run at once, so state touched by
    /// calls and daemon tasks is shared; the sync lock guards the registries in the methods that
    /// take it.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CloudManagement :
        ICloudManagement, ICloudManagementConsumerService, ICloudManagementNodeService, IServerAgentCloudProvider, IDisposable
    {
        private static readonly TimeSpan SERVICE_USAGE_UPDATE_INTERVAL =
            CloudConstants.CLOUD_REFRESH_INTERVAL;

        /// <summary>
        /// Created in Initialise; every session-opening method below dereferences it, so they
        /// require Initialise to have run.
        /// </summary>
        private ICloudStorage cloudStorage;
        private WCFHoster wcfHoster;
        /// <summary>
        /// Holds the requested port until initWCF replaces it with the port the hoster reports;
        /// that value is what getMyInfo and GetWCFBaseAddress publish.
        /// </summary>
        private int wcfPort;
        /// <summary>
        /// Starts as the built-in provider id; Initialise replaces it only with an id present in
        /// platformProviders.
        /// </summary>
        private string preferredCloudProviderId;
        private DaemonManager daemonManager;
        /// <summary>
        /// Decides whether this instance currently holds the right to run the single-instance
        /// daemon tasks; set to null by Dispose.
        /// </summary>
        private AtomicActionLicensor atomicActionLicensor;
        /// <summary>
        /// Guards the registries, the storage assignment and getMyInfo. Monitor locks are
        /// reentrant, so Dispose can reach getMyInfo while already holding it.
        /// </summary>
        private object sync = new object();
        private ICapabilityProvider capabilityProvider;

        public bool ForceStateless { get; private set; }

        /// <summary>
        /// Read from the cloud-central record during Initialise, whereas UniqueId is generated
        /// fresh for each CloudManagement object.
        /// </summary>
        public Guid CloudCentralUniqueId { get; private set; }
        public Guid UniqueId { get; private set; }
        /// <summary>
        /// Set by Dispose before the final record write, so that record is saved with the destroyed
        /// flag.
        /// </summary>
        public bool IsDestroyed { get; private set; }

        /// <summary>
        /// Keyed by instance type id; rebuilt from the platform providers by initCloudManagers.
        /// </summary>
        private readonly Dictionary<string, IInstanceManagerContainer> registeredInstanceManagers =
            new Dictionary<string, IInstanceManagerContainer>();

        /// <summary>
        /// Keyed by capability id and filled together with managerPerCapabilityId by
        /// RegisterCustomFactory, so both maps hold the same keys.
        /// </summary>
        private readonly Dictionary<string, ICloudCustomFactory> factoryPerCapabilityId =
            new Dictionary<string, ICloudCustomFactory>();

        private readonly Dictionary<string, ICloudCapabilityManager> managerPerCapabilityId =
            new Dictionary<string, ICloudCapabilityManager>();

        /// <summary>
        /// Keyed by ProviderId; must be filled before Initialise, which picks the preferred
        /// provider and builds instance managers from these providers.
        /// </summary>
        private readonly Dictionary<string, ICloudPlatformProvider> platformProviders =
            new Dictionary<string, ICloudPlatformProvider>();

        /// <summary>
        /// Per-service memory for GetServiceInformation, used to write a new init message to the
        /// database only when it differs from the last one written.
        /// </summary>
        private class ServiceCacheData
        {
            public DateTime LastUpdateTimestamp;
            public string LastInitMessage;

            public ServiceCacheData()
            {
                LastUpdateTimestamp = DateTime.MinValue;
                // Null means nothing written yet: a later non-null message compares unequal and is
                // stored, while a null message compares equal and is skipped.
                LastInitMessage = null;
            }
        }

        /// <summary>
        /// Keyed by service id; an entry is created on its first lookup.
        /// </summary>
        private CacheManager<ServiceCacheData> serviceInfoCache = new CacheManager<ServiceCacheData>();

        /// <summary>
        /// The database-backed provider that the IServerAgentCloudProvider members delegate to;
        /// null until Initialise, so those members throw NullReferenceException before it.
        /// </summary>
        private IServerAgentCloudProvider ServerAgentCloudProvider;

        public CloudManagement(bool forceStateless)
        {
            UniqueId = Guid.NewGuid();
            ForceStateless = forceStateless;
            IsDestroyed = false;
            daemonManager = new DaemonManager(typeof(CloudManagement).Name);
            // A stateless instance never takes part in atomic actions, so the licensor is asked to
            // manage them only when ForceStateless is false.
            var manageAtomicAction = !ForceStateless;
            atomicActionLicensor = new AtomicActionLicensor(this, manageAtomicAction);
            preferredCloudProviderId = "BuiltInPlatformProvider";
        }

        public void Initialise(
            ISessionFactory cloudSessionFactory,
            int wcfPort,
            ICapabilityProvider capabilityProvider,
            string preferredCloudProvider)
        {
            // Null becomes an empty id, which is then treated like any unregistered id and falls
            // back to the built-in provider.
            preferredCloudProvider = preferredCloudProvider ?? "";

            if (!platformProviders.ContainsKey(preferredCloudProvider))
            {
                preferredCloudProvider = "BuiltInPlatformProvider";
            }

            this.capabilityProvider = capabilityProvider;
            this.wcfPort = wcfPort;

            // If even the built-in provider is not registered, the id keeps its constructor value.
            if (platformProviders.ContainsKey(preferredCloudProvider))
            {
                preferredCloudProviderId = preferredCloudProvider;
            }

            // The preferred id must be settled before initCloudManagers, which uses it to mark the
            // preferred provider's managers as pending.
            lock (sync)
            {
                initCloudManagers();
                this.cloudStorage = new NHibernateStorage(cloudSessionFactory);
            }

            // Needs cloudStorage, so it has to follow the lock block above.
            ServerAgentCloudProvider = new DBServerAgentCloudProvider(cloudStorage.SessionFactory);

            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                var cloudCentralData = CloudLogic.GetCloudCentralData(session);
                CloudCentralUniqueId = cloudCentralData.UniqueId;

                // When the constant is set, the stored licence holder is reset in this session
                // before the licensor is initialised from storage.
                if (CloudConstants.ResetSyncAuthorityAtStart)
                {
                    AtomicActionLicensor.ForceResetLicenseHolder(session);
                }
            }

            atomicActionLicensor.Initialise(cloudStorage);

            // WCF starts only after storage exists, because incoming calls open sessions through
            // cloudStorage.
            initWCF();

            lock (sync)
            {
                // Iterates a copy of the registry; modifying a Dictionary while enumerating it
                // throws.
                foreach (var nodeManagerById in new Dictionary<string, IInstanceManagerContainer>(registeredInstanceManagers))
                {
                    nodeManagerById.Value.Initialise(this, cloudStorage, this.capabilityProvider, ForceStateless);
                }

                foreach (var capabilityManager in managerPerCapabilityId.Values)
                {
                    // Looks the factory up by the manager's own CapabilityId, so a manager whose
                    // id differs from its factory's key raises KeyNotFoundException here.
                    capabilityManager.Start(this, cloudStorage, factoryPerCapabilityId[capabilityManager.CapabilityId]);
                }
            }

            // These three tasks are scheduled only on instances that manage atomic actions; each
            // also returns early whenever this instance is not licensed at that moment.
            if (atomicActionLicensor.ManageAtomicAction)
            {
                daemonManager.AddTask("processTaskQueue", processTaskQueue, TimeSpan.FromSeconds(1));
                daemonManager.AddTask("refreshCapabilityManagerAtomic", refreshCapabilityManagerAtomic, CloudConstants.ATOMIC_ACTION_REFRESH_INTERVAL);
                daemonManager.AddTask("refreshInstanceManager", refreshInstanceManager, CloudConstants.ATOMIC_ACTION_REFRESH_INTERVAL);
            }

            // The heartbeat record is refreshed on every instance, stateless ones included.
            daemonManager.AddTask("refreshCloudManagementInfo", refreshCloudManagementInfo, CloudConstants.CLOUD_REFRESH_INTERVAL);
            daemonManager.Start();
        }

        private void initCloudManagers()
        {
            // Rebuilds from scratch; when two providers yield the same InstanceTypeId, the
            // provider enumerated later wins.
            registeredInstanceManagers.Clear();

            foreach (var provider in platformProviders.Values)
            {
                // Copies the loop variable so each lambda captures this iteration's provider.
                var provider1 = provider;
                // Only the preferred provider's managers are created with the pending flag set.
                var isPending = preferredCloudProviderId == provider1.ProviderId;
           
                provider1.CreateCloudInstanceManagers(isPending)
                    .ConvertAll(manager => new InstanceManagerContainer(provider1, manager))
                    .Foreach(manager => { registeredInstanceManagers[manager.InstanceTypeId] = manager; });
            }
        }

        /// <summary>
        /// Writes this instance's current info as a heartbeat; SaveOrUpdate inserts or updates
        /// depending on whether NHibernate sees the record as new.
        /// </summary>
        private void refreshCloudManagementInfo()
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var myInfo = getMyInfo();
                    session.SaveOrUpdate(myInfo);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Called by Dispose after IsDestroyed is set, so the record written here carries the
        /// destroyed flag and the current timestamp.
        /// </summary>
        private void invalidateCloudManagementRecord()
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    var myInfo = getMyInfo();
                    session.SaveOrUpdate(myInfo);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Builds a fresh snapshot on each call: UTC timestamp, local IP address, published WCF
        /// port, statelessness, destroyed flag and current version string.
        /// </summary>
        private CloudManagementInfo getMyInfo()
        {
            lock (sync)
            {
                var ipAddress = NetworkUtils.GetMyIPAddress(null);
                return new CloudManagementInfo(UniqueId, DateTime.UtcNow, ipAddress, wcfPort, ForceStateless, IsDestroyed, VersionUtils.GetCurrentVersion().ToString());
            }
        }

        private void refreshInstanceManager()
        {
            // Only the licensed instance maintains instance managers.
            if (!atomicActionLicensor.IsLicensed)
            {
                return;
            }

            List<IInstanceManagerContainer> nodeManagers;

            lock (sync)
            {
                // Snapshots under the lock and iterates outside it, so slow maintenance does not
                // hold the lock.
                nodeManagers = new List<IInstanceManagerContainer>(registeredInstanceManagers.Values);
            }

            using (new SpeedProfiler("InstanceManagerPeriodicMaintenanceAtomic"))
            {
                foreach (var nodeManager in nodeManagers)
                {
                    // A failing manager is logged and the loop continues with the next one.
                    try
                    {
                        nodeManager.Manager.PerformPeriodicMaintenance();
                    }
                    catch (Exception ex)
                    {
                        Devel.CriticalWriteException(ex);
                    }
                }
            }
        }

        private void processTaskQueue()
        {
            if (!atomicActionLicensor.IsLicensed)
            {
                return;
            }

            using (new SpeedProfiler("CloudSyncAlgo"))
            {
                using (var session = cloudStorage.SessionFactory.OpenSession())
                {
                    // Decisions made by the algorithm are written through the decision log below.
                    CloudTaskProcessingAlgorithm.ProcessTaskQueue(session, this, writeCloudManagementDecisionLogging);
                }
            }
        }

        private readonly object logsync = new object();

        /// <summary>
        /// Appends one entry to a per-UTC-day file under the common application data folder; for
        /// example message "m" with {node: 7} gives a "&lt;time&gt;: m" line, then 30 spaces
        /// followed by "[node: 7]", then two blank lines. The time text follows the current
        /// culture.
        /// </summary>
        private void writeCloudManagementDecisionLogging(string message, Dictionary<string, string> parameters)
        {
            // A null parameter map logs just the message line.
            parameters = parameters ?? new Dictionary<string, string>();

            try
            {
                var logFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    string.Format("Obnotix/Cloud Management Decisions/{0}.log", DateTime.UtcNow.ToString("yyyy_MM_dd")));
                // Creates the folder when needed, since File.AppendAllText does not create
                // directories.
                FileUtils.EnsureDirectoryExists(new FileInfo(logFilePath).DirectoryName);

                var logLine =
                    string.Format("{0}: {1}\r\n", DateTime.UtcNow.ToLongTimeString(), message);

                foreach (var pair in parameters)
                {
                    logLine += " ".PadRight(30) + string.Format("[{0}: {1}]", pair.Key, pair.Value) + "\r\n";
                }
                logLine += "\r\n\r\n";

                // Whole entries are appended under logsync, so concurrent callers do not
                // interleave their lines.
                lock (logsync)
                {
                    File.AppendAllText(logFilePath, logLine);
                }
            }
            catch (Exception ex)
            {
                // Any failure while logging is recorded and swallowed, so the caller continues
                // unaffected.
                Devel.CriticalWriteException(ex);
            }
        }

        private void refreshCapabilityManagerAtomic()
        {
            if (!atomicActionLicensor.IsLicensed)
            {
                return;
            }

            List<ICloudCapabilityManager> capabilityManagers;

            lock (sync)
            {
                // Snapshot under the lock; the managers then run outside it.
                capabilityManagers = new List<ICloudCapabilityManager>(managerPerCapabilityId.Values);
            }

            using (new SpeedProfiler("CMAtomic"))
            {
                // Capability managers run in parallel; each one's exception is caught and logged
                // inside its own branch.
                ParallelUtils.ForEach(capabilityManagers, capability_manager =>
                {
                    using (new SpeedProfiler(string.Format("CMAtomic - CapabilityId {0}", capability_manager.CapabilityId)))
                    {
                        try
                        {
                            capability_manager.ExecuteAtomicAction();
                        }
                        catch (Exception ex)
                        {
                            Devel.CriticalWriteException(ex);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Periodic tasks are stopped and the licensor released before the final record is written
        /// with IsDestroyed set; WCF hosting is torn down last.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                IsDestroyed = true;

                // The null checks let a repeated Dispose skip the daemon and licensor, while the
                // record write and later steps run again.
                if (daemonManager != null)
                {
                    daemonManager.Stop();
                    daemonManager.Dispose();
                    daemonManager = null;
                }

                if (atomicActionLicensor != null)
                {
                    atomicActionLicensor.Dispose();
                    atomicActionLicensor = null;
                }

                invalidateCloudManagementRecord();

                // An exception from disposing the managers is logged, so the WCF teardown below
                // still happens.
                try
                {
                    registeredInstanceManagers.Values.Foreach(manager =>
                    {
                        manager.Dispose();
                    });
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }

                destroyWCF();
            }
        }

        private void initWCF()
        {
            // Both the node and consumer contracts are served by this same object under their
            // configured names.
            var contracts = new Dictionary<string, Type>();
            contracts[CloudConstants.CLOUD_MANAGEMENT_NODE_INTERFACE] = typeof(ICloudManagementNodeService);
            contracts[CloudConstants.CLOUD_MANAGEMENT_CONSUMER_INTERFACE] = typeof(ICloudManagementConsumerService);
            Devel.LogInfo("Initialising hosting of cloud management on port {0}", wcfPort);
            wcfHoster = new WCFHoster(wcfPort, this, contracts);
            // Takes the port the hoster reports, which may differ from the one requested.
            wcfPort = wcfHoster.Port;
        }

        private void destroyWCF()
        {
            if (wcfHoster != null)
            {
                wcfHoster.Dispose();
                wcfHoster = null;
            }
        }

        public int WcfPort
        {
            get { return wcfPort; }
        }

        /// <summary>
        /// Must be called before Initialise; a provider with an existing ProviderId replaces the
        /// earlier one.
        /// </summary>
        public void RegisterPlatformProvider(params ICloudPlatformProvider[] providers)
        {
            lock (sync)
            {
                providers.Foreach(provider =>
                {
                    platformProviders[provider.ProviderId] = provider;
                });
            }
        }

        /// <summary>
        /// Must be called before Initialise, which starts the managers. Each factory's capability
        /// manager is created here at once; registering the same CapabilityId again replaces both
        /// factory and manager.
        /// </summary>
        public void RegisterCustomFactory(params ICloudCustomFactory[] factories)
        {
            lock (sync)
            {
                foreach (var factory in factories)
                {
                    var service_id = factory.CapabilityId;
                    var capability_manager = factory.CreateCapabilityManager();
                    factoryPerCapabilityId[service_id] = factory;
                    managerPerCapabilityId[service_id] = capability_manager;
                }
            }
        }

        public List<string> GetSupportedNodeFactoryIds()
        {
            lock (sync)
            {
                // Returns a copy, so callers never enumerate the live registry.
                return new List<string>(registeredInstanceManagers.Keys);
            }
        }

        public ICloudStorage GlobalStorage
        {
            get { return cloudStorage; }
        }

        /// <summary>
        /// A null caller is replaced by IPAddress.Any with port 0 so the address lookup has an
        /// endpoint to work with; the result pairs the chosen local IP with the published WCF port.
        /// IPAddress.Parse throws if the lookup returns text that is not an address.
        /// </summary>
        public IPEndPoint GetWCFBaseAddress(IPEndPoint whoIsAsking)
        {
            if (whoIsAsking == null)
            {
                Devel.LogInfo("Request for base address had unknown details for who is asking");
                whoIsAsking = new IPEndPoint(IPAddress.Any, 0);
            }

            Devel.LogInfo("Get base address for {0} on port {1}", whoIsAsking.Address, whoIsAsking.Port);
            var ipaddress = NetworkUtils.GetMyIPAddress(whoIsAsking);
            Devel.LogInfo("Base address for {0} on port {1} is {2}", whoIsAsking.Address, whoIsAsking.Port, ipaddress);
            return new IPEndPoint(IPAddress.Parse(ipaddress), wcfPort);
        }

        public string GetRecommendedInstanceTypeId(ISession session)
        {
            // The indexer throws KeyNotFoundException when the preferred provider is not
            // registered.
            var provider = platformProviders[preferredCloudProviderId];
            var allActiveAgents = getActiveAgents(session);
            // Only instance managers created by the preferred provider are offered for the
            // recommendation.
            var nodeManagers = registeredInstanceManagers.Values.Filter(node_manager => node_manager.Provider == provider);
            return provider.GetRecommendedInstanceTypeId(allActiveAgents, nodeManagers);
        }

        /// <summary>
        /// An unknown instanceTypeId throws KeyNotFoundException from the registry indexer; the
        /// configuration options returned through the out parameter are not used.
        /// </summary>
        public InstanceManagerConfiguration GetInstanceConfiguration(string instanceTypeId)
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                Dictionary<string, ParameterSpec<string>> configOptions;
                var result = CloudLogic.GetInstanceConfiguration(
                    session, instanceTypeId, registeredInstanceManagers[instanceTypeId].Manager, out configOptions);

                return result;
            }
        }

        public int GetNumberOfActiveAndPendingAgents(string instanceTypeId)
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                // Counts only provisions whose ServerRequestedAt has been set, that is, is not
                // DateTime.MinValue.
                var criteriaCallback = new Action<ICriteria>(criteria =>
                {
                    criteria.Add(
                        Restrictions.Not(
                            Restrictions.Eq("ServerRequestedAt", DateTime.MinValue)));
                });

                return CloudLogic.GetAllValidServerAgentProvision(session, instanceTypeId, null, criteriaCallback).Count;
            }
        }

        public CloudNodeProvision CreateNewNode(ISession session, CloudServiceData cloudServiceData, Dictionary<string, string> setupParameters)
        {
            // Creates the provision without an instance type id.
            return CreateNewNode(session, cloudServiceData, setupParameters, null);
        }

        /// <summary>
        /// Saves the new provision in the caller's session without committing, so the caller owns
        /// the transaction. An unknown capability id throws KeyNotFoundException.
        /// </summary>
        public CloudNodeProvision CreateNewNode(ISession session, CloudServiceData cloudServiceData, Dictionary<string, string> setupParameters, string instanceTypeId)
        {
            Devel.LogInfo("Creating new node for {0}", cloudServiceData.Description);

            setupParameters = setupParameters ?? new Dictionary<string, string>();
            CloudResourceUnit requiredResources;
            var factory = factoryPerCapabilityId[cloudServiceData.CapabilityId];
            // Only the required resources, returned through the out parameter, are used from this
            // call.
            CloudLogic.GetNumberOfNodesRequired(session, factory, cloudServiceData.ServiceSettings, out requiredResources);

            var cloudConfiguration =
                CloudLogic.GetCloudCapabilityConfiguration(session, factory);

            // The capability's configured shutdown delay after last usage is copied onto the
            // provision.
            var result = new CloudNodeProvision(
                instanceTypeId, factory.CapabilityId,
                setupParameters, requiredResources, cloudServiceData, cloudConfiguration.ShutdownDelayAfterLastUsageTime);

            session.Save(result);

            return result;
        }

        /// <summary>
        /// Unlike GetInstanceManager, an unknown id is an error here: the debugger break helper
        /// runs and then ArgumentException is thrown.
        /// </summary>
        private IInstanceManagerContainer getNodeManager(string instanceTypeId)
        {
            IInstanceManagerContainer result;
            if (registeredInstanceManagers.TryGetValue(instanceTypeId, out result))
            {
                return result;
            }

            Devel.DebuggerBreak();
            throw new ArgumentException(string.Format("Unknown instanceTypeId: {0}", instanceTypeId));
        }

        public string CreateService(string capabilityId, string description, Dictionary<string, string> serviceSettings,
            string[] usedByServiceIds)
        {
            // Null dependent ids mean no dependents.
            usedByServiceIds = usedByServiceIds ?? new string[0];
            Devel.LogInfo("Creating new service for capability {0}", capabilityId);
            if (!factoryPerCapabilityId.ContainsKey(capabilityId))
            {
                throw new ArgumentException(string.Format("Unknown capability {0}", capabilityId));
            }
            var factory = factoryPerCapabilityId[capabilityId];
            var capabilityManager = getCapabilityManager(capabilityId);

            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                // Dependent services are loaded before the transaction starts; a missing one
                // throws ArgumentException and nothing is saved.
                var usedByServices = getUsedService(usedByServiceIds, session);
                CloudServiceData cloudServiceData;

                using (var transaction = session.BeginTransaction())
                {
                    // Factory defaults are combined with the caller's settings through
                    // DictionaryOverride before the service record is built.
                    var defaultSettings = CloudLogic.GetServiceSettings(factory.CreateDefaultServiceSettings());

                    var mergedSettings =
                        defaultSettings.DictionaryOverride(serviceSettings);

                    cloudServiceData = new CloudServiceData(Guid.NewGuid().ToString(), capabilityId, description,
                        mergedSettings, usedByServices);
                    cloudServiceData.Status.SetMessage(CloudServiceState.Initialising, CloudMessageConstants.RequestServiceCreation.ToString());
                    // The record is saved before the capability manager sees it, and updated
                    // afterwards so anything the manager changed on it is written in the same
                    // transaction.
                    session.Save(cloudServiceData);
                    capabilityManager.CreateCloudService(session, cloudServiceData);
                    session.Update(cloudServiceData);
                    transaction.Commit();
                }

                // Returns the generated GUID string that identifies the new service.
                return cloudServiceData.UniqueId;
            }
        }

        private static List<CloudServiceData> getUsedService(string[] usedByServiceIds, ISession session)
        {
            var result = new List<CloudServiceData>();

            foreach (var usedByServiceId in usedByServiceIds)
            {
                var usedByService = session.Get<CloudServiceData>(usedByServiceId);
                if (usedByService == null)
                {
                    throw new ArgumentException(string.Format("Can't find dependent service {0}", usedByServiceId));
                }

                result.Add(usedByService);
            }
            return result;
        }

        public IPEndPoint GetServiceAddress()
        {
            return GetWCFBaseAddress(null);
        }

        public void HandleCloudNodeCreationFailed(Guid provisionId, string creationFailureMessage)
        {
            Devel.LogInfo("Cloud node creation failed: {0}", creationFailureMessage);
            // Logged locally, then forwarded to the database-backed provider.
            ServerAgentCloudProvider.HandleCloudNodeCreationFailed(provisionId, creationFailureMessage);
        }

        public string GetPreferredCloudProviderId()
        {
            return preferredCloudProviderId;
        }

        public Dictionary<string, bool> IsServiceActive(Set<string> requestedServiceIds)
        {
            return CloudLogic.IsServiceActive(cloudStorage.SessionFactory, requestedServiceIds);
        }

        public void RefreshServiceStatus(string cloudServiceId)
        {
            CloudLogic.RefreshServiceStatus(cloudStorage.SessionFactory, cloudServiceId);
        }

        public void ChangeCloudServiceSettings(string serviceId, Dictionary<string, string> serviceSettings)
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                Devel.LogInfo("Loading cloud service data for {0}", serviceId);
                var serviceData = session.Load<CloudServiceData>(serviceId);
                var key = serviceData.CapabilityId;
                if (!factoryPerCapabilityId.ContainsKey(key))
                {
                    throw new ArgumentException(string.Format("Unknown capability {0}", key));
                }
                var factory = factoryPerCapabilityId[key];
                // Called only for its check: it throws ArgumentException if no capability manager
                // is registered for the capability.
                getCapabilityManager(key);

                using (var transaction = session.BeginTransaction())
                {
                    var defaultSettings = CloudLogic.GetServiceSettings(factory.CreateDefaultServiceSettings());
                    var mergedSettings =
                        defaultSettings.DictionaryOverride(serviceSettings);

                    // The existing settings collection is cleared and refilled, so keys absent
                    // from the merged result are removed.
                    serviceData.ServiceSettings.Clear();
                    mergedSettings.Foreach(pair =>
                    {
                        serviceData.ServiceSettings[pair.Key] = pair.Value;
                    });
                    Devel.LogInfo("Storing cloud service data for capability {0}", serviceData.CapabilityId);

                    session.Save(serviceData);
                    transaction.Commit();
                }
            }
        }

        public void ShutdownService(string serviceId)
        {
            CloudLogic.ShutdownService(cloudStorage.SessionFactory, serviceId);
        }

        /// <summary>
        /// Fills the service status and copies of its active and failed provisions, and may write a
        /// changed custom-initialisation message back to the service status.
        /// </summary>
        public void GetServiceInformation(string capabilityId, string serviceId, out CloudServiceStatus serviceStatus,
            out List<CloudNodeProvision> activeProvisions, out List<CloudNodeProvision> creationFailedProvisions, 
            out TimeSpan nextPoll)
        {
            try
            {
                var capabilityManager = getCapabilityManager(capabilityId);

                using (var session = cloudStorage.SessionFactory.OpenSession())
                {
                    Devel.LogInfo("Get service information for capability {0}, service {1}", capabilityId, serviceId);
                    var serviceData = session.Load<CloudServiceData>(serviceId);

                    // Cached per service across calls; it remembers the last init message this
                    // instance wrote.
                    var serviceCacheData = serviceInfoCache.GetObject(serviceId, () => new ServiceCacheData());

                    IList<CloudNodeProvision> activeProvisionHolders;
                    IList<CloudNodeProvision> failedProvisionHolders;

                    capabilityManager.GetServiceInformation(session, serviceData,
                        out activeProvisionHolders, out failedProvisionHolders, out nextPoll);

                    using (var transaction = session.BeginTransaction())
                    {
                        var changedInitMessage = false;
                        string initMessage = null;

                        // Only during custom initialisation, and only the first active provision's
                        // node message is consulted.
                        if (serviceData.Status.State == CloudServiceState.CustomInitialisation &&
                            activeProvisionHolders.Count > 0)
                        {
                            var node = activeProvisionHolders[0];
                            var status = node.ServiceOwner.Status;
                            var info = node.ExistingNode;
                            if (info != null)
                            {
                                initMessage = info.InitMessage;
                                if (!Equals(serviceCacheData.LastInitMessage, initMessage))
                                {
                                    status.SetMessage(CloudServiceState.CustomInitialisation, initMessage);
                                    session.Update(status);
                                    changedInitMessage = true;
                                }
                            }
                        }

                        // The transaction is committed only when the status was updated, and
                        // rolled back otherwise. The cache changes after the commit, so a failed
                        // commit leaves the message to be written again on a later call.
                        if (changedInitMessage)
                        {
                            transaction.Commit();

                            if (changedInitMessage)
                            {
                                serviceCacheData.LastInitMessage = initMessage;
                            }
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }

                    // Returned provisions are copies with setup parameters cleared and service
                    // owner and container removed.
                    activeProvisions =
                        activeProvisionHolders.ConvertAll<CloudNodeProvision, CloudNodeProvision>(prov => new CloudNodeProvision(prov));

                    activeProvisions.Foreach(prov =>
                    {
                        prov.SetupParameter.Clear();
                        prov.ServiceOwner = null;
                        prov.Container = null;
                    });

                    creationFailedProvisions =
                        failedProvisionHolders.ConvertAll<CloudNodeProvision, CloudNodeProvision>(prov => new CloudNodeProvision(prov));

                    creationFailedProvisions.Foreach(prov =>
                    {
                        prov.SetupParameter.Clear();
                        prov.ServiceOwner = null;
                        prov.Container = null;
                    });

                    serviceStatus = serviceData.Status.Clone();

                    // Caps the polling interval: a manager asking for a longer wait than
                    // CLOUD_MAXIMUM_POLL_TIME gets that maximum instead.
                    if (nextPoll > CloudConstants.CLOUD_MAXIMUM_POLL_TIME)
                    {
                        nextPoll = CloudConstants.CLOUD_MAXIMUM_POLL_TIME;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string[] VerifyCloudNodeInformation(string[] nodeIds)
        {
            // Null or empty input returns an empty array without touching storage.
            nodeIds = nodeIds ?? new string[0];

            if (nodeIds.Length == 0)
            {
                return nodeIds;
            }

            // An id counts as valid only when its agent confirms it. This includes unknown ids and
            // nodes on an unreachable agent, which fall into the invalid set below. An unexpected
            // exception in filterToValidNodeIds propagates, so nothing is marked destroyed.
            var valid_node_ids = filterToValidNodeIds(nodeIds);

            // Every requested id missing from the agents' replies is treated as invalid.
            var invalidNodeIds = nodeIds.Filter(node_id => !valid_node_ids.Contains(node_id));

            if (invalidNodeIds.Count > 0)
            {
                using (var session = cloudStorage.SessionFactory.OpenSession())
                {
                    using (var transaction = session.BeginTransaction())
                    {
                        foreach (var invalidNodeId in invalidNodeIds)
                        {
                            // Ids with no stored record are skipped; the others are logged and
                            // marked destroyed, all in one transaction.
                            var nodeInfo = session.Get<CloudNodeInformation>(invalidNodeId);
                            if (nodeInfo != null)
                            {
                                writeCloudManagementDecisionLogging("Destroying node due to invalid check", new Dictionary<string, string>{
                                    {"node", nodeInfo.RelatedProvisionId.ToString()}
                                });
                                nodeInfo.IsDestroyed = true;
                                session.Update(nodeInfo);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            // Returns only the ids the agents confirmed.
            return valid_node_ids.ToArray();
        }

        /// <summary>
        /// Loads the node records, groups them by parent agent and asks each agent, with one proxy
        /// call, which of its nodes it still knows.
        /// </summary>
        private List<string> filterToValidNodeIds(string[] nodeIds)
        {
            var result = new List<string>();
            try
            {
                using (var session = cloudStorage.SessionFactory.OpenSession())
                {
                    var nodesInfo = new List<CloudNodeInformation>();

                    foreach (var nodeId in nodeIds)
                    {
                        // Ids without a stored record are dropped and never reach an agent.
                        var nodeInfo = session.Get<CloudNodeInformation>(nodeId);
                        if (nodeInfo != null)
                        {
                            nodesInfo.Add(nodeInfo);
                        }
                    }

                    foreach (var serverAgentNodes in StructureUtils.GroupBy(nodesInfo, node => node.Parent))
                    {
                        var agentInfo = serverAgentNodes.Key;
                        var nodeIdsOnAgent = serverAgentNodes.Value;

                        try
                        {
                            using (var proxy = CloudLogic.GetServerAgent(agentInfo).NewProxy())
                            {
                                // The agent is queried with each node's AgentId and its reply is
                                // added to the result as returned; a null reply counts as none
                                // valid.
                                var localServerAgentNodeIds = nodeIdsOnAgent.Select(x => x.AgentId);
                                var validNodeIds = proxy.Object.VerifyNodeInfo(localServerAgentNodeIds.ToArray()) ?? new string[0];
                                result.AddRange(validNodeIds);
                            }
                        }
                        catch (NetworkDownException)
                        {
                            // An unreachable agent is reported dead and its nodes stay out of the
                            // result, so the caller treats them as invalid.
                            CloudLogic.ReportServerAgentIsDead(agentInfo, session);
                        }
                        catch (EndpointNotFoundException)
                        {
                            CloudLogic.ReportServerAgentIsDead(agentInfo, session);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown.
                Devel.CriticalWriteException(ex);
                throw;
                
            }
            return result;
        }

        /// <summary>
        /// Throws ArgumentException for an unregistered capability; GetCapabilityManager exposes
        /// the same lookup.
        /// </summary>
        ICloudCapabilityManager getCapabilityManager(string capabilityId)
        {
            ICloudCapabilityManager result;
            if (managerPerCapabilityId.TryGetValue(capabilityId, out result))
            {
                return result;
            }

            throw new ArgumentException(string.Format("Unknown capabilityId: {0}", capabilityId));
        }

        public List<ServerAgentInfo> GetActiveAgents()
        {
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                var allActiveAgents = getActiveAgents(session);
                // Returns copies made while the session is still open.
                return allActiveAgents.ConvertAll<ServerAgentInfo, ServerAgentInfo>(info => new ServerAgentInfo(info));
            }
        }

        /// <summary>
        /// Active means matching the liveness criterion supplied by CloudConstants.
        /// </summary>
        private static IList<ServerAgentInfo> getActiveAgents(ISession session)
        {
            var allActiveAgentsCriteria = session.CreateCriteria<ServerAgentInfo>();
            allActiveAgentsCriteria.Add(CloudConstants.GetIsAliveCriterion());
            var allActiveAgents = allActiveAgentsCriteria.List<ServerAgentInfo>();

            return allActiveAgents;
        }

        /// <summary>
        /// This member and those below it up to HandleServerAgentShutdown forward unchanged to the
        /// database-backed provider created in Initialise.
        /// </summary>
        public CloudCentralData GetServiceData()
        {
            return ServerAgentCloudProvider.GetServiceData();
        }

        public void SaveNodeInfo(CloudNodeInformation nodeInfo)
        {
            ServerAgentCloudProvider.SaveNodeInfo(nodeInfo);
        }

        /// <summary>
        /// Always reports false.
        /// </summary>
        public bool IsDBDirect
        {
            get { return false; }
        }

        public void LogCloudEvent(string agentId, string description)
        {
            ServerAgentCloudProvider.LogCloudEvent(agentId, description);
        }

        public void HandleCloudNodeInitialising(CloudNodeInformation cloud_info)
        {
            ServerAgentCloudProvider.HandleCloudNodeInitialising(cloud_info);
        }

        public void HandleCloudNodeIsReady(CloudNodeInformation cloudInfo)
        {
            ServerAgentCloudProvider.HandleCloudNodeIsReady(cloudInfo);
        }

        public void SaveServerAgentInfo(ServerAgentInfo serverAgentInfo)
        {
            ServerAgentCloudProvider.SaveServerAgentInfo(serverAgentInfo);
        }

        public void SaveUtilisationLog(UtilisationLog log)
        {
            ServerAgentCloudProvider.SaveUtilisationLog(log);
        }

        public List<WCFProxyFactory<ICloudManagementNodeService>> GetCloudManagements()
        {
            return ServerAgentCloudProvider.GetCloudManagements();
        }

        public void HandleCloudNodeShutdown(string nodeId)
        {
            ServerAgentCloudProvider.HandleCloudNodeShutdown(nodeId);
        }

        public void HandleServerAgentShutdown(ServerAgentInfo serverAgentInfo)
        {
            ServerAgentCloudProvider.HandleServerAgentShutdown(serverAgentInfo);
        }

        /// <summary>
        /// Empty body; a call that returns normally only shows that it reached this instance.
        /// </summary>
        public void Ping()
        {
            
        }

        /// <summary>
        /// Expands every stored capability reservation into resource units: a reservation with
        /// Amount 3 whose service needs 2 units adds 6 clones. Reservations for unregistered
        /// capabilities, reservations whose processing throws, and an Amount of zero or less add
        /// nothing.
        /// </summary>
        public List<CloudResourceUnit> GetPreAllocationBuffers(ISession session)
        {
            var result = new List<CloudResourceUnit>();
            foreach (var eachResourceReservation in 
                session.CreateCriteria<CapabilityResourceReservation>().List<CapabilityResourceReservation>())
            {
                try
                {
                    var capability_id = eachResourceReservation.CapabilityId;

                    if (factoryPerCapabilityId.ContainsKey(capability_id))
                    {
                        var factory = factoryPerCapabilityId[capability_id];

                        var resourcesPerService =
                            CloudLogic.GetResourceListRequiredForService(session, factory, eachResourceReservation.ServiceSettings);

                        for (var i = 0; i < eachResourceReservation.Amount; i++)
                        {
                            // Each repetition clones the units, so no two entries share a resource
                            // object.
                            var resourceInstance = resourcesPerService.ConvertAll(resource => resource.Clone());
                            result.AddRange(resourceInstance);
                        }
                    }
                }
                catch (Exception)
                {
                    
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null for a null, empty or unknown id instead of throwing.
        /// </summary>
        public IInstanceManagerContainer GetInstanceManager(string instanceTypeId)
        {
            if (string.IsNullOrEmpty(instanceTypeId))
            {
                return null;
            }

            if (registeredInstanceManagers.ContainsKey(instanceTypeId))
            {
                return registeredInstanceManagers[instanceTypeId];
            }
            return null;
        }

        public void ReportServerAgentIsDead(ServerAgentInfo agentInfo)
        {
            // Opens its own session, unlike filterToValidNodeIds, which reports dead agents on its
            // current session.
            using (var session = cloudStorage.SessionFactory.OpenSession())
            {
                CloudLogic.ReportServerAgentIsDead(agentInfo, session);
            }
        }

        public ICloudCapabilityManager GetCapabilityManager(string capabilityId)
        {
            return getCapabilityManager(capabilityId);
        }
    }
}
