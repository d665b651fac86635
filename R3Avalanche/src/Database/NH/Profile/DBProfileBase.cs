using System.IO;
using NHibernate;
using R3.Avalanche.Database.NH.Migrations;
using R3.Avalanche.Database.NH.Migrations.Announcers;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Server;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// A profile's database on one engine. The instance DatabaseCoreModule registers is a template:
    /// GenerateConfiguration makes the instance for one profile, and EnsureDBCompatible migrates its
    /// database to the latest storage version with the engine's MigrationProcessorFactory.
    /// </summary>
    public abstract class DBProfileBase : IDBProfile
    {
        /// <summary>
        /// Injected once and shared by every clone, because MemberwiseClone copies the reference.
        /// </summary>
        private readonly IDatabaseMigrationService _migrationService;
        private ISessionFactory _defaultSessionFactory;

        protected DBProfileBase(IDatabaseMigrationService migrationService)
        {
            _migrationService = migrationService;
        }

        public ProfileDBConfig ProfileConfig { get; set; }
        public IDatabaseConfigurationInfo DBConfig { get; set; }
        public FileInfo DatabaseFile { get; set; }
        public IMigrationProcessorFactory MigrationProcessorFactory { get; set; }

        public ISessionFactory DefaultSessionFactory
        {
            // Built on first read from the DBConfig this instance holds at that moment, then
            // reused.
            get { return _defaultSessionFactory ?? (_defaultSessionFactory = CreateNewSessionFactory()); }
        }

        public IDBProfile Clone()
        {
            // MemberwiseClone copies the cached session factory along with everything else.
            // Clearing it makes the clone build its own factory from its own DBConfig instead of
            // using the template's.
            var clone = (DBProfileBase)MemberwiseClone();
            clone._defaultSessionFactory = null;
            return clone;
        }

        public IDBProfile GenerateConfiguration(ProfileDBConfig profileConfig, ICapabilityProvider capabilityProvider, string serverOwnerName, IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory, bool isCloudServer = false)
        {
            // Works on a clone so the registered template's ProfileConfig and DBConfig are never
            // overwritten.
            var profile = (DBProfileBase)Clone();
            profile.ProfileConfig = profileConfig;
            profile.Configure(managedDbClusterLocation, profileDirectory);
            return profile;
        }

        /// <summary>Sets DBConfig (and DatabaseFile for a file database) for ProfileConfig.</summary>
        protected abstract void Configure(IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory);

        public void EnsureDBCompatible(IDatabaseUpgradeStatusTarget statusTarget = null, bool allowDbUpgrade = true, ICapabilityProvider capabilityProvider = null, string serverOwnerName = null, bool requireUpgradeConfirmation = false)
        {
            // With upgrades disallowed nothing is checked at all, and the database is not even
            // opened.
            if (!allowDbUpgrade) return;
            // The migrations build the schema, so this factory leaves it as it is.
            var sessionFactory = NHibernateUtils.CreateSessionFactory(DBConfig, false, typeof(db_scenarioMap).Assembly);
            // The stored storage version is read here, before Migrate runs, so
            // LegacyStorageVersion is the value from before any migration.
            var storageVersionStore = new StorageVersionStore(sessionFactory);
            var migrationSettings = new MigrationSettings
            {
                ServerOwnerName = serverOwnerName,
                SessionFactory = sessionFactory,
                DatabaseProfile = this,
                CapabilityProvider = capabilityProvider,
                Announcer = new UiTextWriterAnnouncer(message => { if (statusTarget != null) statusTarget.HandleDatabaseUpgradeProgress(message); }),
                LegacyStorageVersion = storageVersionStore.GetCurrentStorageVersion(),
                LegacyStorageVersionService = storageVersionStore,
                Assembly = typeof(DBProfileBase).Assembly,
                MigrationOptions = new MigrationOptions(),
                MigrationProcessorFactory = MigrationProcessorFactory
            };
            // Every callback checks statusTarget for null, so a call with no arguments (as from
            // Internal_FinalizeInitDB) migrates silently.
            _migrationService.Migrate(migrationSettings,
                message => { if (statusTarget != null) statusTarget.HandleDatabaseUpgradeSucceeded(message); },
                () => { if (statusTarget != null) statusTarget.HandleDatabaseUpgradeCancelled(); },
                message => { if (statusTarget != null) statusTarget.HandleDatabaseUpgradeFailed(message); },
                requireUpgradeConfirmation);
        }

        public abstract bool DoesDatabaseExist(FileSystemRecordManager fileManager);

        /// <summary>Creates the empty database when it is missing; true when it was created.</summary>
        public abstract bool Internal_EnsureDBExists(FileSystemRecordManager fileManager);

        public void Internal_FinalizeInitDB(FileSystemRecordManager fileManager)
        {
            // Uses the defaults: upgrade allowed, no progress target, no confirmation asked.
            EnsureDBCompatible();
        }

        public abstract void Internal_RenameDatabaseUsingProfileName(string newProfileName, FileSystemRecordManager fileManager);

        public abstract void EnsureDBDeleted(FileSystemRecordManager fileManager);

        /// <summary>Lays out the profile's file storage directory that the database's records point into.</summary>
        public void Internal_MarkDatabaseInitialised(FileSystemRecordManager fileManager)
        {
            // The directory is created before the flag is set, so a failure here leaves
            // IsProfileDirectoryInitialised unchanged.
            fileManager.CreateDirectory(ProfileConstants.GetFileStorageDirectory(ProfileConfig));
            ProfileConfig.IsProfileDirectoryInitialised = true;
        }

        public ISessionFactory CreateNewSessionFactory()
        {
            return DBUtils.CreateSessionFactory(DBConfig);
        }
    }
}
