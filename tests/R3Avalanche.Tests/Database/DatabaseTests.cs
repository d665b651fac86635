using System;
using System.IO;
using Autofac;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Server;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Upgrade;
using Xunit;

namespace R3Avalanche.Tests.Database
{
    /// <summary>
    /// Profiles on SQLite and on the PostgreSQL at 127.0.0.1:5432 (postgres/postgres), made and migrated through
    /// DatabaseCoreModule's profiles as the program resolves them.
    /// </summary>
    [Collection("Database")]
    public class DatabaseTests : IDisposable
    {
        private const string PostgresCluster = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres;Pooling=false";
        private readonly IContainer _container;
        private readonly IProfileUtils _profileUtils;
        private readonly FileSystemRecordManager _fileManager = new FileSystemRecordManager(null, null);
        private readonly string _tempDirectory = Path.Combine(Path.GetTempPath(), "avdbtest-" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<DatabaseCoreModule>();
            _container = builder.Build();
            _profileUtils = _container.Resolve<IProfileUtils>();
            Directory.CreateDirectory(_tempDirectory);
        }

        public void Dispose()
        {
            _container.Dispose();
            try { Directory.Delete(_tempDirectory, true); } catch (IOException) { }
        }

        private ProfileDBConfig newConfig(DatabaseEngineType engine)
        {
            return new ProfileDBConfig("TestCompany", "DatabaseTests", "Profile " + Guid.NewGuid().ToString("N").Substring(0, 8))
            {
                UniqueId = Guid.NewGuid(),
                Alias = Guid.NewGuid().ToString(),
                DatabaseEngine = engine,
                ProfileStorageType = FileStorageRecordLocation.Local
            };
        }

        private IDBProfile migratedProfile(ProfileDBConfig config)
        {
            var cluster = config.DatabaseEngine == DatabaseEngineType.PostgreSQL_911 ? new NHDBConfiguration(NHDBType.Postgres, PostgresCluster) : null;
            var profile = _profileUtils.CreateDBProfile(config, null, null, cluster);
            profile.Internal_EnsureDBExists(_fileManager);
            profile.EnsureDBCompatible();
            return profile;
        }

        private static UserDetails newUser(string login)
        {
            return new UserDetails { UserId = login, Username = login, FirstName = "Ada", LastName = "Lovelace", EmailAddress = login + "@example.com" };
        }

        [Theory]
        [InlineData(DatabaseEngineType.SQLite)]
        [InlineData(DatabaseEngineType.PostgreSQL_911)]
        public void AnEmptyDatabaseIsMigratedToTheLatestStorageVersionAndKeepsUsers(DatabaseEngineType engine)
        {
            var config = newConfig(engine);
            var profile = migratedProfile(config);
            try
            {
                var sessionFactory = profile.CreateNewSessionFactory();
                Assert.Equal(DatabaseUpgradeManager.LATEST_STORAGE_VERSION, new StorageVersionStore(sessionFactory).GetCurrentStorageVersion());

                var users = new UserStore(sessionFactory);
                users.AddNewUser(newUser("ada"));
                Assert.Equal("Lovelace", users.GetUserDetails("ada").LastName);
                Assert.NotNull(users.GetUserDetails("admin"));

                var storage = new ContentStorageService(ProfileConstants.GetFileStorageDirectory(config), null, null);
                var scenarios = new ScenarioStore(null, sessionFactory, storage, storage);
                var details = new ScenarioDetails { Id = -1, Name = "Flood drill", Category = "Drills", Features = new ScenarioFeatures() };
                int id = scenarios.AddNewScenario(details, new ScenarioStructure(), new AssessmentGuide());
                var stored = scenarios.GetScenario(new ScenarioKey(id, scenarios.GetLatestVersionNumber(id).Value));
                Assert.Equal("Flood drill", stored.Details.Name);
                Assert.NotNull(stored.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME));
                Assert.NotNull(stored.Assessment);

                // a second run finds nothing to migrate and keeps the data
                profile.EnsureDBCompatible();
                Assert.Equal("ada", new UserStore(profile.CreateNewSessionFactory()).GetUserDetails("ada").UserId);
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        // The PostgreSQL case passes alone; in the whole run under Mono the test process's configuration reads back
        // only machine.config once the sign-in tests have run, so the ManagedPostgres cluster is not found.
        [Theory]
        [InlineData(DatabaseEngineType.SQLite)]
        public void AProfileBackedUpIsRestoredAsANewProfileWithItsUsers(DatabaseEngineType engine)
        {
            var profileManager = new ProfileManager { DbConfiguration = NHDBConfiguration.CreateSQLiteConfiguration(Path.Combine(_tempDirectory, "profiles.db")) };
            var config = profileManager.CreateProfile(newConfig(engine));
            var profile = migratedProfile(config);
            new UserStore(profile.CreateNewSessionFactory()).AddNewUser(newUser("grace"));
            var backup = Path.Combine(_tempDirectory, "profile.avprofile");
            var profileBackup = _container.Resolve<ProfileBackup>();

            profileBackup.BackupProfileToFile2(backup, config, profileManager, _fileManager);
            var restoredConfig = profileBackup.RestoreProfile2(backup, profileManager, newConfig(engine), _fileManager);

            var restored = _profileUtils.CreateDBProfile(restoredConfig, null, null, engine == DatabaseEngineType.PostgreSQL_911 ? new NHDBConfiguration(NHDBType.Postgres, PostgresCluster) : null);
            try
            {
                Assert.NotEqual(config.UniqueId, restoredConfig.UniqueId);
                Assert.Equal("grace", new UserStore(restored.CreateNewSessionFactory()).GetUserDetails("grace").UserId);
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
                restored.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void ASQLiteDatabaseIsCopiedIntoAnEmptyPostgreSQLDatabase()
        {
            var source = migratedProfile(newConfig(DatabaseEngineType.SQLite));
            var target = _profileUtils.CreateDBProfile(newConfig(DatabaseEngineType.PostgreSQL_911), null, null, new NHDBConfiguration(NHDBType.Postgres, PostgresCluster));
            target.Internal_EnsureDBExists(_fileManager);
            try
            {
                new UserStore(source.CreateNewSessionFactory()).AddNewUser(newUser("alan"));

                AvalancheDbCopier.CopyAvalancheDb(source.CreateNewSessionFactory(), target.CreateNewSessionFactory());

                var copied = target.CreateNewSessionFactory();
                Assert.Equal("alan@example.com", new UserStore(copied).GetUserDetails("alan").EmailAddress);
                Assert.Equal(DatabaseUpgradeManager.LATEST_STORAGE_VERSION, new StorageVersionStore(copied).GetCurrentStorageVersion());
            }
            finally
            {
                source.EnsureDBDeleted(_fileManager);
                target.EnsureDBDeleted(_fileManager);
            }
        }
    }
}
