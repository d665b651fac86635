/*
 * Publishes the server's ten WCF services and packages the resulting endpoint references in a
 * serializable ServerServiceReference, which a client turns into a ServerServicesWCFConnector
 * holding one connector per service. Publishing runs on parallel tasks, and the constructor waits
 * up to a minute and then returns even if some tasks are still running, so code reading the
 * properties should call WaitUntilReferenceReady first. The connector offers typed proxies for
 * nine of the services, routes one listener object to every duplex callback contract, and passes
 * login changes and shutdown to each connector in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtoBuf;
using R3.Avalanche.Types.Client;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Marked for both binary and protobuf serialization so that it can be sent to clients; only
    /// the ten references belong to the protobuf contract.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ServerServiceReference
    {
        /// <summary>
        /// The ProtoMember numbers are the protobuf wire tags, and changing or reusing one breaks
        /// reading data written with the old numbers. Private setters let the publishing tasks and
        /// the deserializer assign values while callers can only read them.
        /// </summary>
        [ProtoMember(1)]
        public WCFServiceReference ScenarioService { get; private set; }
        [ProtoMember(2)]
        public WCFServiceReference SessionService { get; private set; }
        [ProtoMember(3)]
        public WCFServiceReference UserService { get; private set; }
        [ProtoMember(4)]
        public WCFServiceReference CompanyService { get; private set; }
        [ProtoMember(5)]
        public WCFServiceReference FilerService { get; private set; }
        [ProtoMember(6)]
        public WCFServiceReference RoomManagementService { get; private set; }
        [ProtoMember(7)]
        public WCFServiceReference CloudCapabilityService { get; private set; }
        [ProtoMember(8)]
        public WCFServiceReference StorageService { get; private set; }
        [ProtoMember(9)]
        public WCFServiceReference CompetencyService { get; private set; }
        [ProtoMember(10)]
        public WCFServiceReference GlobalSyncRepository { get; private set; }

        /// <summary>
        /// Lets protobuf create an empty instance before filling in the members; field initializers
        /// still run, so _allTasks is an empty list here.
        /// </summary>
        protected ServerServiceReference() //for protobuf
        {
        }

        /// <summary>
        /// Each service implementation from serverServices is published with the same preset, and
        /// the returned reference is stored in the matching property when its task finishes.
        /// </summary>
        public ServerServiceReference(WCFMultiHoster wcfPublisher, IServerServices serverServices, WCFHosterPreset preset)
        {
            // The using scope covers both starting the tasks and the bounded wait, so it ends only
            // after that wait returns.
            using (new SpeedProfiler("ServerServiceReference publishing reference"))
            {
                // All ten tasks start at once through Task.Run, so the properties are assigned
                // from thread-pool threads in no fixed order; each property stays null until its
                // own task completes.
                var tasks = new Task[]
                                {
                                    Task.Run(() =>
                                    ScenarioService =
                                    wcfPublisher
                                        .PublishService<IScenarioServiceWCFDuplex, IScenariosServiceListener>(
                                            serverServices
                                                .ScenarioService, preset)),
                                    Task.Run(() =>
                                    SessionService =
                                    wcfPublisher
                                        .PublishService<ISessionServiceWCFDuplex, ISessionServiceListener>(
                                            serverServices
                                                .SessionService,
                                            preset)),
                                    Task.Run(() =>
                                    UserService =
                                    wcfPublisher
                                        .PublishService<IUserServiceWCFDuplex, IUserServiceListener>(serverServices
                                                .UserService,
                                            preset)),
                                    Task.Run(() =>
                                    CompanyService =
                                    wcfPublisher
                                        .PublishService<ICompanyServiceWCFDuplex, ICompanyServiceListener>(
                                            serverServices
                                                .CompanyService, preset)),
                                    Task.Run(() =>
                                    FilerService =
                                    wcfPublisher
                                        .PublishService<IFilerServiceWCFDuplex, IFilerServiceListener>(serverServices
                                                .FilerService,
                                            preset)),
                                    Task.Run(() =>
                                        RoomManagementService =
                                            wcfPublisher
                                                .
                                                PublishService<IRoomManagementServiceWCFDuplex,
                                                    IRoomManagementServiceListener>(
                                                    serverServices.RoomManagementService, preset)), Task.Run(() =>
                                                        CloudCapabilityService =
                                                        wcfPublisher
                                                            .
                                                            PublishService
                                                            <ICloudCapabilityServiceWCFDuplex,
                                                        ICloudCapabilityServiceListener>(serverServices.
                                                        CloudCapabilityService,
                                                                                                           preset)),
                                                Task.Run(() =>
                                                StorageService =
                                                wcfPublisher
                                                    .PublishService<IStorageServiceWCF, IReconnectibleClient>(
                                                        serverServices
                                                            .StorageService,
                                                        preset)), Task.Run(
                                                            () =>
                                                            CompetencyService =
                                                            wcfPublisher
                                                                .PublishService
                                                                <ICompetencyServiceWCF, IReconnectibleClient>(
                                                                serverServices.CompetencyService,
                                                                preset)), Task.Run(() =>
                                                                                   GlobalSyncRepository =
                                                                                   wcfPublisher
                                                                                       .PublishService
                                                                                       <ObjectSynchronization.
                                                                                           ISharedObjectMasterRepositoryWCF
                                                                                       ,
                                                                                       ObjectSynchronization.
                                                                                           ISharedObjectLocalRepositoryWCF
                                                                                           >(
                                                                                           serverServices.
                                                                                               GlobalSyncRepository,
                                                                                           preset))
                                };
                // The tasks are kept so that WaitUntilReferenceReady can block on any that are
                // still running after the timeout below.
                _allTasks.AddRange(tasks);
                // Waits at most 60 000 ms; on timeout only a warning is logged and construction
                // carries on. If all tasks finish inside the limit but one has faulted, Wait
                // throws an AggregateException out of the constructor.
                if (!Task.WhenAll(tasks).Wait(60 * 1000))
                    Devel.LogWarning("It has taken longer than 1 minute to publish all the server services");
            }
        }

        /// <summary>
        /// Excluded from serialization, so a received copy has no tasks to wait on. A formatter
        /// that skips constructors leaves this field null, which WaitUntilReferenceReady checks
        /// for.
        /// </summary>
        [NonSerialized]
        private readonly List<Task> _allTasks = new List<Task>();

        /// <summary>
        /// Blocks with no timeout until every publishing task has finished, and a faulted task
        /// makes Task.WaitAll throw an AggregateException. Returns at once when the list is null or
        /// every task is already done.
        /// </summary>
        public void WaitUntilReferenceReady()
        {
            if (_allTasks != null)
            {
                Task.WaitAll(_allTasks.ToArray());
            }
        }

        /// <summary>
        /// Builds a new connector over these references on each call. The listener must implement
        /// all seven duplex callback interfaces, because the connector constructor casts it to each
        /// one.
        /// </summary>
        public ServerServicesWCFConnector GetConnector(IServerListener listener)
        {
            return new ServerServicesWCFConnector(this, listener);
        }
    }

    /// <summary>
    /// Holds one WcfConnector for each published service except GlobalSyncRepository and exposes
    /// each connector's proxy as a typed property. The constructor is internal, so code outside
    /// this assembly gets an instance through ServerServiceReference.GetConnector.
    /// </summary>
    public class ServerServicesWCFConnector
    {
        /// <summary>
        /// Each service property only forwards to its connector's Proxy, so it shows whatever that
        /// connector holds at the time of the call.
        /// </summary>
        public IScenarioServiceWCFDuplex ScenarioService
        {
            get { return _scenarioServiceConnector.Proxy; }
        }


        /// <summary>
        /// Each duplex connector pairs the service contract with the callback contract the server
        /// calls back on; the storage and competency connectors further down take only a service
        /// contract and no listener.
        /// </summary>
        private readonly WcfConnector<IScenarioServiceWCFDuplex, IScenariosServiceListener>
            _scenarioServiceConnector;


        public ISessionServiceWCFDuplex SessionService
        {
            get { return _sessionServiceConnector.Proxy; }
        }


        private readonly WcfConnector<ISessionServiceWCFDuplex, ISessionServiceListener>
            _sessionServiceConnector;


        public IUserServiceWCFDuplex UserService
        {
            get { return _userServiceConnector.Proxy; }
        }


        private readonly WcfConnector<IUserServiceWCFDuplex, IUserServiceListener> _userServiceConnector;


        public ICompanyServiceWCFDuplex CompanyService
        {
            get { return _companyServiceConnector.Proxy; }
        }


        private readonly WcfConnector<ICompanyServiceWCFDuplex, ICompanyServiceListener> _companyServiceConnector;


        public IFilerServiceWCFDuplex FilerService
        {
            get { return _filerServiceConnector.Proxy; }
        }


        private readonly WcfConnector<IFilerServiceWCFDuplex, IFilerServiceListener> _filerServiceConnector;


        public IRoomManagementServiceWCFDuplex RoomManagementService
        {
            get { return _roomManagementServiceConnector.Proxy; }
        }


        private readonly WcfConnector<IRoomManagementServiceWCFDuplex, IRoomManagementServiceListener>
            _roomManagementServiceConnector;


        public ICloudCapabilityServiceWCFDuplex CloudCapabilityService
        {
            get { return _cloudCapabilityServiceConnector.Proxy; }
        }


        private readonly WcfConnector<ICloudCapabilityServiceWCFDuplex, ICloudCapabilityServiceListener>
            _cloudCapabilityServiceConnector;


        public IStorageServiceWCF StorageService
        {
            get { return _storageServiceConnector.Proxy; }
        }


        private readonly WcfConnector<IStorageServiceWCF> _storageServiceConnector;


        public ICompetencyServiceWCF CompetencyService
        {
            get { return _competencyServiceConnector.Proxy; }
        }


        private readonly WcfConnector<ICompetencyServiceWCF> _competencyServiceConnector;


        /// <summary>
        /// The listener is cast once per duplex connector, in field order, so a listener that lacks
        /// a callback interface fails with InvalidCastException at the first one it lacks.
        /// </summary>
        internal ServerServicesWCFConnector(ServerServiceReference reference, IServerListener listener)
        {
            _scenarioServiceConnector =
                new WcfConnector<IScenarioServiceWCFDuplex, IScenariosServiceListener>
                    (reference.ScenarioService, (IScenariosServiceListener) listener);
            _sessionServiceConnector = new WcfConnector<ISessionServiceWCFDuplex, ISessionServiceListener>
                (reference.SessionService, (ISessionServiceListener) listener);
            _userServiceConnector = new WcfConnector<IUserServiceWCFDuplex, IUserServiceListener>
                (reference.UserService, (IUserServiceListener) listener);
            _companyServiceConnector = new WcfConnector<ICompanyServiceWCFDuplex, ICompanyServiceListener>
                (reference.CompanyService, (ICompanyServiceListener) listener);
            _filerServiceConnector = new WcfConnector<IFilerServiceWCFDuplex, IFilerServiceListener>
                (reference.FilerService, (IFilerServiceListener) listener);
            _roomManagementServiceConnector =
                new WcfConnector<IRoomManagementServiceWCFDuplex, IRoomManagementServiceListener>
                    (reference.RoomManagementService, (IRoomManagementServiceListener) listener);
            _cloudCapabilityServiceConnector =
                new WcfConnector<ICloudCapabilityServiceWCFDuplex, ICloudCapabilityServiceListener>
                    (reference.CloudCapabilityService, (ICloudCapabilityServiceListener) listener);
            // These two connectors are built from the reference alone, because their contracts
            // take no callback listener.
            _storageServiceConnector = new WcfConnector<IStorageServiceWCF>(reference.StorageService);
            _competencyServiceConnector = new WcfConnector<ICompetencyServiceWCF>(reference.CompetencyService);
        }


        /// <summary>
        /// Calls NotifyClientIdChanged on every connector in a fixed order; if one call throws, the
        /// connectors after it are not called.
        /// </summary>
        public void NotifyLoginChanged()
        {
            _scenarioServiceConnector.NotifyClientIdChanged();
            _sessionServiceConnector.NotifyClientIdChanged();
            _userServiceConnector.NotifyClientIdChanged();
            _companyServiceConnector.NotifyClientIdChanged();
            _filerServiceConnector.NotifyClientIdChanged();
            _roomManagementServiceConnector.NotifyClientIdChanged();
            _cloudCapabilityServiceConnector.NotifyClientIdChanged();
            _storageServiceConnector.NotifyClientIdChanged();
            _competencyServiceConnector.NotifyClientIdChanged();
        }

        /// <summary>
        /// Shuts every connector down in the same order as NotifyLoginChanged; an exception from
        /// one stops the rest from being shut down.
        /// </summary>
        public void Shutdown()
        {
            _scenarioServiceConnector.Shutdown();
            _sessionServiceConnector.Shutdown();
            _userServiceConnector.Shutdown();
            _companyServiceConnector.Shutdown();
            _filerServiceConnector.Shutdown();
            _roomManagementServiceConnector.Shutdown();
            _cloudCapabilityServiceConnector.Shutdown();
            _storageServiceConnector.Shutdown();
            _competencyServiceConnector.Shutdown();
        }
    }
}
