/*
 * Builds the RuntimeConfiguration that describes a server's database profile, ports, capability
 * provider and user account service. There are three entry points: a profile taken from the local
 * profile manager, a SQLite in-memory profile, and a caller-supplied cloud profile. All three go
 * through createConfig, which builds the ServerConfiguration and asks the injected profile
 * utilities for the database profile. For non-cloud runs, createConfig also points CloudDB at that
 * same database config. New default profiles get a random GUID alias when none is given, and their
 * database engine is chosen from the cloud flag and the application name.
 */
using System;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Server;
using R3.Avalanche.Cloud;
using Autofac;
using Newtonsoft.Json;
using R3.Avalanche.Utils;

namespace R3.Avalanche.SimTypes
{
    public class RuntimeManagerAdapter: IRuntimeManager 
    {
        public string DataSourceZipFile { get; set; }
        private readonly ILifetimeScope _lifetimeScope;
        private readonly IProfileUtils _profileUtils;

        public RuntimeManagerAdapter(ILifetimeScope lifetimeScope, IProfileUtils profileUtils)
        {
            _lifetimeScope = lifetimeScope;
            _profileUtils = profileUtils;
        }

        public RuntimeConfiguration CreateStandardConfigForNonCloud(string applicationName, bool isLocal)
        {
            IProfileManager profileManager = ProfileUtils.GetDefaultLocalProfileManager(applicationName, createIfMissing: true);
            ProfileDBConfig profileConfig = getProfileConfigForNonCloud(applicationName,profileManager);
            return createConfig(profileConfig,false,null,null,isLocal,null, null);
        }

        /// <summary>
        /// DataSourceZipFile is read at call time and used as the connection string, so it must be
        /// set before this call. Company, profile and alias are all fixed to "Default".
        /// </summary>
        public RuntimeConfiguration CreateStandardConfigForNonCloudInMemory(string applicationName, bool isLocal)
        {
            ProfileDBConfig profileConfig = new ProfileDBConfig("Default", applicationName, "Default")
            {
                Alias = "Default",
                DatabaseEngine = DatabaseEngineType.SQLite_InMemory,
                ProfileStorageType = FileStorageRecordLocation.InMemory,
                DatabaseConnectionString = DataSourceZipFile
            };
            return createConfig(profileConfig, false, null, null, isLocal, null, null);
        }

        public RuntimeConfiguration CreateConfigForCloud(ProfileDBConfig profileDbConfig, string serverOwnerName, string preferredCloudProviderId, string accountProviderServiceAddress, IDatabaseConfigurationInfo managedAvdbCluster)
        {
            // Cloud configs are never standalone, so isLocal is passed as false whatever the
            // caller wants.
            return createConfig(profileDbConfig,true, serverOwnerName, preferredCloudProviderId,false, accountProviderServiceAddress, managedAvdbCluster);
        }

        public WCFProxyFactory<IUserAccountProviderService> GetDefaultUserAccountProvider(string providerServiceAddress)
        {
            if ( String.IsNullOrEmpty(providerServiceAddress))
            {
                return null;
            }
            var wcfPreset = WCFHosterPreset.Client;
            if ( providerServiceAddress.ToLower().StartsWith("https"))
            {
                wcfPreset = WCFHosterPreset.ClientSecure;
            }

            return new WCFProxyFactory<IUserAccountProviderService>( providerServiceAddress, wcfPreset );
        }

        /// <summary>
        /// Unlike the non-cloud path, this only builds the config and does not register it with any
        /// profile manager. A null or empty alias is replaced by a new GUID.
        /// </summary>
        public ProfileDBConfig CreateDefaultProfileConfigForCloud(string alias, string companyId, string applicationName,string profileName)
        {
            return createNewDefaultDbConfig(companyId, applicationName, profileName, true, alias); 
        }

        /// <summary>
        /// The non-cloud entry points pass null for owner, cloud provider id, account service
        /// address and cluster, so the account provider comes back null and CreateDBProfile
        /// receives no managed cluster.
        /// </summary>
        private RuntimeConfiguration createConfig(ProfileDBConfig profileConfig, bool isCloudServer, string serverOwnerName, string preferredCloudProviderId, bool isLocal, string accountProviderServiceAddress, IDatabaseConfigurationInfo managedAvdbCluster)
        {
            Devel.LogInfo("Creating runtime configuration...");
            Devel.LogInfo("Profile configuration: {0} cloudserver: {1} owner: {2} pcpi: {3} local: {4} apsa: {5}", profileConfig.Alias, isCloudServer, serverOwnerName, preferredCloudProviderId, isLocal, accountProviderServiceAddress);
            Devel.LogInfo("Data configuration: {0}", managedAvdbCluster);

            string amazonAccess;
            string amazonSecret;
            AmazonEC2Utils.GetAmazonKeyFromConfigFile(out amazonAccess, out amazonSecret);
            var serverConfiguration = new ServerConfiguration()
            {
               WebStoreLocation = ReleaseConstants.WEB_STORE_LOCATION, 
               IsStandalone = isLocal,
               IsCloudServer = isCloudServer,
               Alias = profileConfig.Alias,
               CloudWebSiteLocation = ReleaseConstants.ORCHARD_ROOT_WEB_URL
            };
            
            //outside a cloud server the bootstrapper ports are set explicitly
            if (!isCloudServer)
            {
                serverConfiguration.BootstrapperWcfPort = NetworkConstants.BOOTSTRAPPER_SERVICE_PORT;
                serverConfiguration.MainRelayPort = NetworkConstants.SERVER_RELAY_MAIN_PORT;
                serverConfiguration.TransferPort = NetworkConstants.TRANSFER_SERVICE_PORT;    
            }

            // The same capability provider instance is stored on the runtime config and passed to
            // CreateDBProfile, so both see the same settings from the config file.
            CapabilityProvider capabilityProvider = CloudConstants.GetCapabilityProviderFromConfigFile();
            var runtimeConfig = new RuntimeConfiguration()
            {
                ServerOwnerName = serverOwnerName,
                Configuration = serverConfiguration,
                CapabilityProvider = capabilityProvider,
                PreferredCloudProviderId = preferredCloudProviderId,
                ExternalAccountProviderServiceAddress = GetDefaultUserAccountProvider(accountProviderServiceAddress)
            };
            // This must run before the CloudDB assignment below, which reads
            // AvalancheProfile.DBConfig; without it that read would fail.
            runtimeConfig.AvalancheProfile = _profileUtils.CreateDBProfile(profileConfig, capabilityProvider, serverOwnerName, managedAvdbCluster, isCloudServer);

            Devel.LogInfo("Avalanche profile database configuration: {0}",runtimeConfig.AvalancheProfile.DBConfig);
            Devel.LogInfo("Avalanche profile configuration: {0}", runtimeConfig.AvalancheProfile.ProfileConfig);
            
            //the generated DB def we might expect to be different for some cloud cases
            if (!isCloudServer)
            {
                Devel.LogInfo("This is not a cloud server, so we will store the cloud database in the same database as the avalanche database");
                // CloudDB gets the same DBConfig reference rather than a copy of its values. For
                // cloud servers CloudDB is not set here.
                runtimeConfig.CloudDB = runtimeConfig.AvalancheProfile.DBConfig;
            }
           
            return runtimeConfig;
        }

        /// <summary>
        /// Falls back to a new local "Default"/"Default" profile only when the manager reports no
        /// active profile. That profile gets a GUID alias and is registered through CreateProfile
        /// before it is returned.
        /// </summary>
        private ProfileDBConfig getProfileConfigForNonCloud(string applicationName, IProfileManager profileManager)
        {
            ProfileDBConfig profileConfig = profileManager.GetActiveProfile(applicationName);

            if (null == profileConfig)
            {
                profileConfig = createNewDefaultDbConfig("Default", applicationName,"Default",false,null);
                profileManager.CreateProfile(profileConfig);    
            }

            return profileConfig;
        }

        /// <summary>
        /// Engine choice: in cloud mode it is always StrongFileSystem with ManagedPostgres911,
        /// whatever the application. Otherwise storage is LocalFileSystem, with SQLite_Local for
        /// the listed applications and ManagedPostgres911 for any other. For example, a non-cloud
        /// "TeamReady" gets SQLite_Local, while "Avalanche ST" in cloud mode still gets Postgres.
        /// </summary>
        private ProfileDBConfig createNewDefaultDbConfig(string companyId, string applicationName, string profileName, bool isCloudMode, string alias)
        {
            if (string.IsNullOrEmpty(alias))
            {
                alias = Guid.NewGuid().ToString();    
            }
            //set the application type
            bool appDefaultsToSQLite = useSQLiteOnNewDatabase(applicationName);
            //initialise the default database within AppData as we can't create anything in the installation folder
            var profileConfig = new ProfileDBConfig(companyId, applicationName, profileName){Alias = alias};

            if (isCloudMode)
            {
                profileConfig.ProfileStorageType = FileStorageRecordLocation.StrongFileSystem;
                profileConfig.DatabaseEngine = DatabaseEngineType.ManagedPostgres911;
            }
            else
            {
                if (appDefaultsToSQLite)
                {
                    profileConfig.ProfileStorageType = FileStorageRecordLocation.LocalFileSystem;
                    profileConfig.DatabaseEngine = DatabaseEngineType.SQLite_Local; 
                }
                else
                {
                    profileConfig.ProfileStorageType = FileStorageRecordLocation.LocalFileSystem;
                    profileConfig.DatabaseEngine = DatabaseEngineType.ManagedPostgres911; 
                }
            }
            return profileConfig;
        }

		//Returns true if its app type is: 
		//  Avalanche Debug
		//  Avalanche ST
		//  Avalanche TTX
		//  Avalanche ST Express
		//  TeamReady
		//  Aerodrome-X
        private bool useSQLiteOnNewDatabase(string applicationName)
        {
            // The comparison is exact and case-sensitive, so "avalanche st" does not match and a
            // new non-cloud profile for it would use Postgres.
            if (applicationName == "Avalanche Debug" ||
                applicationName == "Avalanche ST" ||
                applicationName == "Avalanche TTX" ||
                applicationName == "Avalanche ST Express" ||
                applicationName == "TeamReady" ||
                applicationName == "Aerodrome-X")
                return true;
            return false;
        }
    }
}
