/*
 * Runs the server as one blocking call: Run calls start, waits on the console, and always calls
 * stop afterwards, even when start throws part way through. The fields keep each resource that
 * start creates, so stop can release just the ones that exist by checking each for null. The
 * hosters list only gains services that opened. start also replaces two process-wide settings, the
 * Autofac lifetime scope and the debug log writer, and stop puts the earlier ones back. The class
 * is also the database upgrade status target, and its success callback sets the flag that start
 * prints afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Autofac;
using Ionic.Zip;
using NHibernate;
using ObjectSynchronization;
using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Engine.AVSHosterComponents;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;

namespace R3.Avalanche.Server
{
    /// <summary>
    /// The server mode: makes the container, the runtime configuration and the profile's database,
    /// then the stores, the storage, the global sync repository, the transfer server and the hosted
    /// services; serves until its input ends (Enter, or end of standard input) and shuts them down in
    /// reverse order. A service that can't be hosted is reported and the rest goes on serving.
    /// </summary>
    public class ServerStart : IDatabaseUpgradeStatusTarget
    {
        private readonly string dataSourceZipFile;
        /// <summary>
        /// Holds only services whose hoster was created and became ready, in hosting order; stop
        /// disposes them from last to first.
        /// </summary>
        private readonly List<WCFHoster> hosters = new List<WCFHoster>();
        private IContainer container;
        /// <summary>
        /// The lifetime scope that Utilities held before start replaced it; stop restores it before
        /// disposing the container.
        /// </summary>
        private ILifetimeScope previousLifetimeScope;
        private RuntimeConfiguration runtimeConfiguration;
        private ISessionFactory sessionFactory;
        private TransferServer transferServer;
        private SharedObjectMasterRepository globalSyncRepository;
        private Log4NetWriter logWriter;
        private ILogWriter previousLogWriter;
        private CloudManagement cloudManagement;
        /// <summary>
        /// Set only by HandleDatabaseUpgradeSucceeded while EnsureDBCompatible runs, and read once
        /// afterwards for the start-up message.
        /// </summary>
        private bool databaseMigrated;

        /// <summary>
        /// With a data source zip file the profile is the adapter's in-memory one, else the active
        /// local profile.
        /// </summary>
        public ServerStart(string dataSourceZipFile)
        {
            this.dataSourceZipFile = dataSourceZipFile;
        }

        public int Run()
        {
            try
            {
                start();
                Console.WriteLine(@"Serving: press Enter or end the input to stop");
                // Blocks until a line is read or the input ends; at end of input ReadLine returns
                // null, so closed or redirected input stops the server straight away.
                Console.In.ReadLine();
            }
            finally
            {
                // stop runs even when start threw, which is why it checks every field that start
                // might not have reached.
                stop();
            }
            return 0;
        }

        private void start()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<DatabaseCoreModule>();
            container = builder.Build();
            // The previous scope is saved before the container replaces it, so that stop can
            // restore it.
            previousLifetimeScope = Utilities.LifetimeScope;
            Utilities.LifetimeScope = container;

            var runtimeManager = new RuntimeManagerAdapter(container, container.Resolve<IProfileUtils>());
            if (String.IsNullOrEmpty(dataSourceZipFile))
            {
                runtimeConfiguration = runtimeManager.CreateStandardConfigForNonCloud(ProductDetails.ApplicationName, false);
            }
            else
            {
                runtimeManager.DataSourceZipFile = dataSourceZipFile;
                runtimeConfiguration = runtimeManager.CreateStandardConfigForNonCloudInMemory(ProductDetails.ApplicationName, false);
            }
            ServerConfiguration configuration = runtimeConfiguration.Configuration;

            IDBProfile profile = runtimeConfiguration.AvalancheProfile;
            FileSystemRecordManager fileManager = runtimeConfiguration.CreateFileManager();
            Console.WriteLine(@"Profile {0} (alias {1}), database engine {2}", profile.ProfileConfig.ProfileName, profile.ProfileConfig.Alias, profile.ProfileConfig.DatabaseEngine);
            // The order matters: the database must exist before its compatibility check runs, and
            // it is marked initialised only after that check, before a session factory is made for
            // it.
            bool created = profile.Internal_EnsureDBExists(fileManager);
            profile.EnsureDBCompatible(this);
            profile.Internal_MarkDatabaseInitialised(fileManager);
            sessionFactory = profile.CreateNewSessionFactory();
            // By this point databaseMigrated is true only if EnsureDBCompatible reported a
            // successful upgrade back to this object.
            Console.WriteLine(@"Profile database {0}, {1}: storage version {2}", created ? "created" : "found", databaseMigrated ? "migrated" : "nothing to migrate",
                new StorageVersionStore(sessionFactory).GetCurrentStorageVersion());

            // The external account provider is optional: with no address configured the membership
            // service is given null instead of a proxy.
            var userMembershipService = new UserMembershipService(runtimeConfiguration, new UserStore(sessionFactory),
                runtimeConfiguration.ExternalAccountProviderServiceAddress == null ? null : runtimeConfiguration.ExternalAccountProviderServiceAddress.NewProxy().Object);
            foreach (UserDetails user in userMembershipService.GetUserList())
                Console.WriteLine(@"User: {0} ({1})", user.UserId, user.Username);

            FileStorageRecord fileStorage = ProfileConstants.GetFileStorageDirectory(profile.ProfileConfig);
            var storageService = new ContentStorageService(fileStorage, runtimeConfiguration.CapabilityProvider, runtimeConfiguration.ServerOwnerName);
            Console.WriteLine(@"File storage: {0}", fileStorage.DirPath);

            // The transfer server encrypts every transfer with the server's key, which the
            // bootstrapper's download ticket discloses to the launcher.
            if (configuration.ServerSecurityKey == null)
                configuration.ServerSecurityKey = newSecurityKey();
            // A key is made only when the configuration has none; a key that is already configured
            // is used as it is.
            transferServer = new TransferServer(configuration.TransferPort, configuration.ServerSecurityKey);
            // The handler only logs and prints, so it is attached before Start to catch a failure
            // raised there, and start carries on with the remaining services.
            transferServer.OnStartFailure += ex =>
            {
                DebugUtils.WriteException("The transfer server could not listen on port " + configuration.TransferPort, ex);
                Console.WriteLine(@"Transfer server not listening on port {0}: {1}", configuration.TransferPort, ex.Message);
            };
            transferServer.Start();
            Console.WriteLine(@"Transfer port: {0}", configuration.TransferPort);

            globalSyncRepository = new SharedObjectMasterRepository();

            // The log writer is replaced for the whole process; the previous one is kept so that
            // stop can put it back before disposing this one.
            logWriter = new Log4NetWriter(ProductDetails.ApplicationName, runtimeConfiguration.CapabilityProvider, CloudConstants.GetLoggingPath(ProductDetails.ApplicationName), runtimeConfiguration.ServerOwnerName);
            previousLogWriter = DebugSettings.LogWriter;
            DebugSettings.LogWriter = logWriter;

            var serverInfo = new ServerInfoService(runtimeConfiguration);
            // Cloud management is optional: a constant can turn it off, and startCloudManagement
            // catches its own failures, so in either case the hosting below still runs.
            if (CloudConstants.DontRunCloudManagementOnAvalancheServer)
            {
                Console.WriteLine(@"Cloud management: not run on this server (DontRunCloudManagementOnAvalancheServer)");
            }
            else
            {
                startCloudManagement(serverInfo);
            }

            // The bootstrapper gets the server details and a newly built client download ticket
            // through these two callbacks whenever it needs them.
            var bootstrapper = new AvalancheBootstrapperService(getServerDetails, createClientDownloadTicket, null);
            host(NetworkConstants.BOOTSTRAPPER_SERVICE_INTERFACE, configuration.BootstrapperWcfPort, bootstrapper, typeof(IAvalancheBootstrapperService), NetworkConstants.BOOTSTRAPPER_SERVICE_PROTOCOL);
            // The launcher calls the server info over HTTPS on the main port.
            host(NetworkConstants.SERVER_INFO_INTERFACE_NAME, NetworkConstants.SERVER_MAIN_PORT, serverInfo, typeof(IServerInfoWCF), WCFHosterPreset.HTTPS);
            // These have no port of their own: each gets a free one, tried once, so a host that
            // can't open is reported instead of retried on port after port.
            host(NetworkConstants.SERVER_WCF_FILE_STORAGE_SERVICE_NAME, NetworkUtils.GetFreeLocalPort(), storageService, typeof(IStorageServiceWCF), configuration.DefaultHostingPreset);
            // The global sync repository is hosted under its contract's type name rather than
            // under a named constant.
            host(typeof(ISharedObjectMasterRepositoryWCF).Name, NetworkUtils.GetFreeLocalPort(), globalSyncRepository, typeof(ISharedObjectMasterRepositoryWCF), configuration.DefaultHostingPreset);
        }

        private void startCloudManagement(ServerInfoService serverInfo)
        {
            try
            {
                var avsHoster = new AVSHosterCustomFactory(() => serverInfo);
                var asHoster = new ASHosterCustomFactory();
                var relay = new RelayCustomFactory();
                // The engine hub is initialised with the three factories, and the built-in
                // platform provider reuses those same factory instances.
                CloudEngineHub.Initialise(avsHoster, asHoster, relay, new BuiltInPlatformProvider(new CloudNodeRuntimeFactory(avsHoster, asHoster, relay)), new AmazonPlatformProvider());
                // A port of its own, tried once: on port 0 its hoster would retry port after port.
                ServerConfiguration configuration = runtimeConfiguration.Configuration;
                // Only a zero port is replaced: for example, 0 becomes whatever GetFreeLocalPort
                // returns and is written back into the configuration, while a configured 8000
                // stays 8000.
                if (configuration.CloudManagementPort == 0)
                    configuration.CloudManagementPort = NetworkUtils.GetFreeLocalPort();
                cloudManagement = CloudEngineHub.CreateCloudManagement(CloudLogic.CreateCloudSessionFactory(runtimeConfiguration.CloudDB), configuration.CloudManagementPort,
                    runtimeConfiguration.CapabilityProvider, false, runtimeConfiguration.PreferredCloudProviderId, true);
                Console.WriteLine(@"Cloud management started with port {0}", cloudManagement.WcfPort);
            }
            catch (Exception ex)
            {
                // Any failure, from initialising the hub to creating the management, ends up here;
                // cloudManagement then stays null, so stop skips it.
                DebugUtils.WriteException("Cloud management could not start", ex);
                Console.WriteLine(@"Cloud management not started: {0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Hosts the service on the port given, tried once; prints its address, or why it could not
        /// open.
        /// </summary>
        private void host(string serviceName, int port, object service, Type contract, WCFHosterPreset preset)
        {
            // The address is worked out before hosting so that both the success message and the
            // failure message can show it.
            string address = WCFUtils.GetWCFAddress(preset, "localhost", port, serviceName);
            try
            {
                // If the constructor or the readiness wait throws, the hoster is never added to
                // the list, so stop never disposes it.
                var hoster = new WCFHoster(port, service, new Dictionary<string, Type> { { serviceName, contract } }, preset, null, true);
                hoster.WaitUntilReady();
                hosters.Add(hoster);
                Console.WriteLine(@"Hosted {0} at {1}", serviceName, address);
            }
            catch (Exception ex)
            {
                DebugUtils.WriteException("Could not host " + serviceName + " at " + address, ex);
                Console.WriteLine(@"Not hosted {0} at {1}: {2}: {3}", serviceName, address, ex.GetType().Name, ex.Message);
            }
        }

        private void stop()
        {
            // Hosters are closed in the reverse of the order they were opened, and each one
            // finishes disposing before the next begins.
            for (int i = hosters.Count - 1; i >= 0; i--)
            {
                hosters[i].Dispose();
                hosters[i].WaitForDisposeComplete();
            }
            hosters.Clear();
            // The other resources follow, each released only if start got far enough to create it.
            if (cloudManagement != null)
                cloudManagement.Dispose();
            if (logWriter != null)
            {
                // The previous log writer is restored before this one is disposed, so the
                // process-wide setting is never left on a disposed writer.
                DebugSettings.LogWriter = previousLogWriter;
                logWriter.Dispose();
            }
            if (globalSyncRepository != null)
                globalSyncRepository.Dispose();
            if (transferServer != null)
                transferServer.Stop();
            if (sessionFactory != null)
                sessionFactory.Dispose();
            if (container != null)
            {
                // In the same way, the lifetime scope is restored before the container it pointed
                // to is disposed.
                Utilities.LifetimeScope = previousLifetimeScope;
                container.Dispose();
            }
            Console.WriteLine(@"Server stopped");
        }

        private static byte[] newSecurityKey()
        {
            // 16 bytes filled by the cryptographic random generator; this is used only when the
            // configuration had no key.
            var key = new byte[16];
            using (var random = new RNGCryptoServiceProvider())
                random.GetBytes(key);
            return key;
        }

        /// <summary>
        /// Every server alias gets the same answer: this application's name and current version,
        /// with no semantic version.
        /// </summary>
        private static void getServerDetails(string serverAlias, out string applicationName, out Version version, out string semanticVersion)
        {
            applicationName = AvalancheConstants.DEFAULT_CLOUD_AVALANCHE_APP;
            version = VersionUtils.GetCurrentVersion();
            semanticVersion = null;
        }

        /// <summary>
        /// The client is this program: its folder, zipped, is sent by the transfer server under the
        /// ticket's token, as the launcher's BootstrapManager downloads and unzips it.
        /// </summary>
        private StorageTransferTicket createClientDownloadTicket()
        {
            // Each call zips the entry assembly's whole folder into a new temporary file, so every
            // ticket refers to a freshly built package.
            string package = FileUtils.GetTempFileName(".zip");
            using (var zip = new ZipFile())
            {
                zip.AddDirectory(AssemblyUtils.EntryAssemblyDirectory);
                zip.Save(package);
            }
            var ticket = new StorageTransferTicket(TransferDirectionType.Download, FileStorageRecordLocation.Database);
            ticket.Parameters[StorageTransferParameterKey.FileStorageRecordName] = Path.GetFileName(package);
            // The token that PrepareSendingData returns for the package is what ties this ticket
            // to the file that the transfer server sends.
            ticket.Parameters[StorageTransferParameterKey.BootstrapperServiceFileToken] = transferServer.PrepareSendingData(package);
            ticket.Parameters[StorageTransferParameterKey.BootstrapperServicePort] = transferServer.ListenerPort.ToString();
            // Both values are stored as text: the listener port in decimal and the transfer
            // server's key in base64.
            ticket.Parameters[StorageTransferParameterKey.BootstrapperServiceDisclosedPassword] = Convert.ToBase64String(transferServer.SecurityKey);
            return ticket;
        }

        #region IDatabaseUpgradeStatusTarget

        /// <summary>
        /// The start, sub-progress and cancel callbacks do nothing; progress goes to debug output,
        /// failure goes to the console, and success only sets the flag that start reads.
        /// </summary>
        public void HandleDatabaseUpgradeStarted(string nicknameVersionFrom, string nicknameVersionTo)
        {
        }

        public void HandleDatabaseUpgradeProgress(string progressMessage)
        {
            DebugUtils.DebugWriteLine(progressMessage);
        }

        public void HandleDatabaseUpgradeSubProgress(float percentage)
        {
        }

        public void HandleDatabaseUpgradeFailed(string failureMessage)
        {
            Console.WriteLine(@"Profile database upgrade failed: {0}", failureMessage);
        }

        public void HandleDatabaseUpgradeCancelled()
        {
        }

        public void HandleDatabaseUpgradeSucceeded(string successMessage)
        {
            databaseMigrated = true;
        }

        #endregion
    }
}
