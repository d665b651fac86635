/*
 * Runs the program's database layer against real SQLite files and a local PostgreSQL server. Each
 * test makes a fresh profile, creates and migrates its database through IProfileUtils, uses the
 * stores on it, and deletes it in a finally block. migrateTo runs FluentMigrator only up to a
 * chosen migration, so a test can plant rows with executeSql that a later migration must deal
 * with, then read the result with querySql. The Autofac container and a temporary directory are
 * made per test instance and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Autofac;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Database.NH.Migrations;
using R3.Avalanche.Database.NH.Migrations.Announcers;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Server;
using R3.Avalanche.SimTypes;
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
        /// <summary>
        /// Pooling=false keeps connections out of a pool, so no pooled connection to the server
        /// stays open after a test.
        /// </summary>
        private const string PostgresCluster = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=postgres;Pooling=false";
        private readonly IContainer _container;
        private readonly IProfileUtils _profileUtils;
        /// <summary>
        /// Both constructor arguments are null; the tests use it only to create and delete profile
        /// databases.
        /// </summary>
        private readonly FileSystemRecordManager _fileManager = new FileSystemRecordManager(null, null);
        /// <summary>
        /// A directory unique to this test instance, holding the profiles store and the backup
        /// file.
        /// </summary>
        private readonly string _tempDirectory = Path.Combine(Path.GetTempPath(), "avdbtest-" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            // xUnit makes a new instance for each test, so every test gets its own container built
            // from DatabaseCoreModule.
            var builder = new ContainerBuilder();
            builder.RegisterModule<DatabaseCoreModule>();
            _container = builder.Build();
            _profileUtils = _container.Resolve<IProfileUtils>();
            Directory.CreateDirectory(_tempDirectory);
        }

        public void Dispose()
        {
            _container.Dispose();
            // An IOException while deleting is ignored, so cleanup cannot fail the test.
            try { Directory.Delete(_tempDirectory, true); } catch (IOException) { }
        }

        private ProfileDBConfig newConfig(DatabaseEngineType engine)
        {
            // Name, UniqueId and Alias are new on every call, so profiles made in one run do not
            // clash; storage is local.
            return new ProfileDBConfig("TestCompany", "DatabaseTests", "Profile " + Guid.NewGuid().ToString("N").Substring(0, 8))
            {
                UniqueId = Guid.NewGuid(),
                Alias = Guid.NewGuid().ToString(),
                DatabaseEngine = engine,
                ProfileStorageType = FileStorageRecordLocation.Local
            };
        }

        /// <summary>
        /// Makes a profile as the program would and brings its database to the latest version;
        /// tests that need an earlier version call CreateDBProfile and migrateTo themselves
        /// instead.
        /// </summary>
        private IDBProfile migratedProfile(ProfileDBConfig config)
        {
            // Only PostgreSQL needs the cluster connection; SQLite takes null.
            var cluster = config.DatabaseEngine == DatabaseEngineType.PostgreSQL_911 ? new NHDBConfiguration(NHDBType.Postgres, PostgresCluster) : null;
            var profile = _profileUtils.CreateDBProfile(config, null, null, cluster);
            // The database must exist before EnsureDBCompatible can migrate it.
            profile.Internal_EnsureDBExists(_fileManager);
            profile.EnsureDBCompatible();
            return profile;
        }

        /// <summary>
        /// Runs the program's migrations on the profile's database up to and including the given one, the way
        /// FluentMigratorDbMigrationService runs them all: a later call is a later start of the program.
        /// </summary>
        private static void migrateTo(IDBProfile profile, long version)
        {
            // Reads the legacy storage version the database holds so far; the migration settings
            // need both that value and the store itself.
            var storageVersions = new StorageVersionStore(NHibernateUtils.CreateSessionFactory(profile.DBConfig, false, typeof(db_scenarioMap).Assembly));
            var settings = new MigrationSettings
            {
                DatabaseProfile = profile,
                Announcer = new UiTextWriterAnnouncer(message => { }),
                LegacyStorageVersion = storageVersions.GetCurrentStorageVersion(),
                LegacyStorageVersionService = storageVersions,
                Assembly = typeof(DBProfileBase).Assembly,
                MigrationOptions = new MigrationOptions(),
                MigrationProcessorFactory = ((DBProfileBase)profile).MigrationProcessorFactory
            };
            // A short-lived service provider wires the settings, the migration types found in the
            // assembly and a FluentMigrator runner on the profile's connection string; leaving the
            // block disposes it.
            using (var services = new ServiceCollection().AddSingleton(settings).AddSingleton<IMigrationSourceItem>(new MigrationTypes(settings.Assembly))
                                    .AddLogging().AddFluentMigratorCore()
                                    .ConfigureRunner(runnerBuilder => settings.MigrationProcessorFactory.Create(runnerBuilder, profile.DBConfig.ConnectionString, settings.MigrationOptions))
                                    .BuildServiceProvider(false))
            {
                // MigrateUp applies each pending migration whose number is at most version, in
                // ascending order.
                services.GetRequiredService<IMigrationRunner>().MigrateUp(version);
            }
        }

        private static void executeSql(IDBProfile profile, string sql)
        {
            // Each call builds its own session factory and session, runs the statement and
            // disposes the session.
            using (var session = NHibernateUtils.CreateSessionFactory(profile.DBConfig, false, typeof(db_scenarioMap).Assembly).OpenSession())
            {
                session.CreateSQLQuery(sql).ExecuteUpdate();
            }
        }

        private static object querySql(IDBProfile profile, string sql)
        {
            using (var session = NHibernateUtils.CreateSessionFactory(profile.DBConfig, false, typeof(db_scenarioMap).Assembly).OpenSession())
            {
                // UniqueResult returns the single value of the query, or null when no row matches.
                return session.CreateSQLQuery(sql).UniqueResult();
            }
        }

        /// <summary>A stored session of a new scenario, with the given people involved.</summary>
        private static int newSession(ISessionFactory sessionFactory, ProfileDBConfig config, params string[] peopleInvolved)
        {
            // ScenarioStore takes this one content service for both of its storage arguments.
            var storage = new ContentStorageService(ProfileConstants.GetFileStorageDirectory(config), null, null);
            var scenarios = new ScenarioStore(null, sessionFactory, storage, storage);
            // The details carry Id -1; the id that AddNewScenario returns, together with its
            // latest version number, forms the key the session refers to.
            int scenarioId = scenarios.AddNewScenario(new ScenarioDetails { Id = -1, Name = "Flood drill", Category = "Drills", Creator = "ada", Features = new ScenarioFeatures() }, new ScenarioStructure(), new AssessmentGuide());
            var key = new ScenarioKey(scenarioId, scenarios.GetLatestVersionNumber(scenarioId).Value);
            Guid snapshotId;
            // The snapshot id from AddNewSession is discarded; only the session id is returned.
            return new SessionStore(sessionFactory).AddNewSession(new SessionDetails(-1, DateTime.UtcNow, "ada", "Drill", key, ScenarioType.RealTimeFunctionalExercise, true, new List<string>(peopleInvolved)), out snapshotId);
        }

        private static UserDetails newUser(string login)
        {
            return new UserDetails { UserId = login, Username = login, FirstName = "Ada", LastName = "Lovelace", EmailAddress = login + "@example.com" };
        }

        /// <summary>
        /// Runs once on SQLite and once on the PostgreSQL server.
        /// </summary>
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
                // A migrated empty database records the latest storage version.
                Assert.Equal(DatabaseUpgradeManager.LATEST_STORAGE_VERSION, new StorageVersionStore(sessionFactory).GetCurrentStorageVersion());

                var users = new UserStore(sessionFactory);
                users.AddNewUser(newUser("ada"));
                Assert.Equal("Lovelace", users.GetUserDetails("ada").LastName);
                // The admin account exists after migration alone, though the test never added it.
                Assert.NotNull(users.GetUserDetails("admin"));

                var storage = new ContentStorageService(ProfileConstants.GetFileStorageDirectory(config), null, null);
                var scenarios = new ScenarioStore(null, sessionFactory, storage, storage);
                var details = new ScenarioDetails { Id = -1, Name = "Flood drill", Category = "Drills", Features = new ScenarioFeatures() };
                int id = scenarios.AddNewScenario(details, new ScenarioStructure(), new AssessmentGuide());
                var stored = scenarios.GetScenario(new ScenarioKey(id, scenarios.GetLatestVersionNumber(id).Value));
                Assert.Equal("Flood drill", stored.Details.Name);
                // The scenario read back has its main timeline region and an assessment.
                Assert.NotNull(stored.Structure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME));
                Assert.NotNull(stored.Assessment);

                // a second run finds nothing to migrate and keeps the data
                profile.EnsureDBCompatible();
                // A fresh session factory still finds the login added before the second run.
                Assert.Equal("ada", new UserStore(profile.CreateNewSessionFactory()).GetUserDetails("ada").UserId);
            }
            finally
            {
                // The database is deleted even if an assertion failed.
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        // The PostgreSQL case passes alone; in the whole run under Mono the test process's configuration reads back
        // only machine.config once the sign-in tests have run, so the ManagedPostgres cluster is not found.
        [Theory]
        [InlineData(DatabaseEngineType.SQLite)]
        public void AProfileBackedUpIsRestoredAsANewProfileWithItsUsers(DatabaseEngineType engine)
        {
            // Profiles are listed in a SQLite store inside the temp directory, so backup and
            // restore work on a manager of their own.
            var profileManager = new ProfileManager { DbConfiguration = NHDBConfiguration.CreateSQLiteConfiguration(Path.Combine(_tempDirectory, "profiles.db")) };
            // CreateProfile returns the config as the manager stored it, and that config is the
            // one backed up.
            var config = profileManager.CreateProfile(newConfig(engine));
            var profile = migratedProfile(config);
            new UserStore(profile.CreateNewSessionFactory()).AddNewUser(newUser("grace"));
            var backup = Path.Combine(_tempDirectory, "profile.avprofile");
            var profileBackup = _container.Resolve<ProfileBackup>();

            profileBackup.BackupProfileToFile2(backup, config, profileManager, _fileManager);
            // Restoring with a fresh config yields a new profile config whose database holds the
            // backed-up users.
            var restoredConfig = profileBackup.RestoreProfile2(backup, profileManager, newConfig(engine), _fileManager);

            // The restored profile is opened without migrating it, and its users are read straight
            // away.
            var restored = _profileUtils.CreateDBProfile(restoredConfig, null, null, engine == DatabaseEngineType.PostgreSQL_911 ? new NHDBConfiguration(NHDBType.Postgres, PostgresCluster) : null);
            try
            {
                Assert.NotEqual(config.UniqueId, restoredConfig.UniqueId);
                // The backed-up profile's UniqueId is not reused, and its user comes across.
                Assert.Equal("grace", new UserStore(restored.CreateNewSessionFactory()).GetUserDetails("grace").UserId);
            }
            finally
            {
                // Both databases are removed, the original and the restored one.
                profile.EnsureDBDeleted(_fileManager);
                restored.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void ASQLiteDatabaseIsCopiedIntoAnEmptyPostgreSQLDatabase()
        {
            // The source is fully migrated, while the target is only created and left for the
            // copier to fill.
            var source = migratedProfile(newConfig(DatabaseEngineType.SQLite));
            var target = _profileUtils.CreateDBProfile(newConfig(DatabaseEngineType.PostgreSQL_911), null, null, new NHDBConfiguration(NHDBType.Postgres, PostgresCluster));
            target.Internal_EnsureDBExists(_fileManager);
            try
            {
                new UserStore(source.CreateNewSessionFactory()).AddNewUser(newUser("alan"));

                AvalancheDbCopier.CopyAvalancheDb(source.CreateNewSessionFactory(), target.CreateNewSessionFactory());

                var copied = target.CreateNewSessionFactory();
                Assert.Equal("alan@example.com", new UserStore(copied).GetUserDetails("alan").EmailAddress);
                // The copy also carries the storage version record, so the target reads as fully
                // migrated.
                Assert.Equal(DatabaseUpgradeManager.LATEST_STORAGE_VERSION, new StorageVersionStore(copied).GetCurrentStorageVersion());
            }
            finally
            {
                source.EnsureDBDeleted(_fileManager);
                target.EnsureDBDeleted(_fileManager);
            }
        }
        [Fact]
        public void AFailedLegacyMigrationLeavesTheStorageVersionUnrecorded()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            // Created but not migrated, so migrateTo decides which migrations run.
            var profile = _profileUtils.CreateDBProfile(config, null, null, null);
            profile.Internal_EnsureDBExists(_fileManager);
            try
            {
                // Stops at migration 201501010005, before the move to version 20, so the planted
                // row meets that move later.
                migrateTo(profile, 201501010005);
                // a scenario stored without a structure: the move to version 20 finds no main timeline in it
                executeSql(profile, "insert into scenario (id, vernumber) values (1, 1)");

                // The row has no structure, so the move throws NullReferenceException, and it
                // escapes MigrateUp.
                Assert.Throws<NullReferenceException>(() => migrateTo(profile, 201604130020));

                // The failed run recorded no version of 20 or above.
                Assert.True(new StorageVersionStore(profile.CreateNewSessionFactory()).GetCurrentStorageVersion() < 20);
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        // features that cannot be read, and a scenario stored without features
        [Theory]
        [InlineData("insert into scenario (id, vernumber, features) values (1, 1, 'not serialized features')")]
        [InlineData("insert into scenario (id, vernumber) values (1, 1)")]
        public void TheMoveToVersion23PassesAScenarioWhoseFeaturesCannotBeReadOrAreMissing(string insertScenario)
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = _profileUtils.CreateDBProfile(config, null, null, null);
            profile.Internal_EnsureDBExists(_fileManager);
            try
            {
                // Migrations up to 201604130022 run first, so the planted scenario meets the move
                // to version 23 on its own.
                migrateTo(profile, 201604130022);
                executeSql(profile, insertScenario);

                migrateTo(profile, 201604130023);

                // Reaching 23 shows the move completed despite the unreadable or missing features.
                Assert.Equal(23, new StorageVersionStore(profile.CreateNewSessionFactory()).GetCurrentStorageVersion());
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void AScenarioWithoutFeaturesIsStored()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = migratedProfile(config);
            try
            {
                var storage = new ContentStorageService(ProfileConstants.GetFileStorageDirectory(config), null, null);
                var scenarios = new ScenarioStore(null, profile.CreateNewSessionFactory(), storage, storage);
                // Unlike the other tests, this scenario is given no ScenarioFeatures.
                int id = scenarios.AddNewScenario(new ScenarioDetails { Id = -1, Name = "Flood drill", Category = "Drills" }, new ScenarioStructure(), new AssessmentGuide());

                Assert.Equal("Flood drill", scenarios.GetScenario(new ScenarioKey(id, scenarios.GetLatestVersionNumber(id).Value)).Details.Name);
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void TheMoveToVersion24GivesEachStoredScenarioItsUniqueIds()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = _profileUtils.CreateDBProfile(config, null, null, null);
            profile.Internal_EnsureDBExists(_fileManager);
            try
            {
                migrateTo(profile, 201604130023);
                // The row has only an id and a version, so the move to version 24 must fill in the
                // rest.
                executeSql(profile, "insert into scenario (id, vernumber) values (1, 1)");

                migrateTo(profile, 201604130024);
                // Both unique id columns are filled for the old row, and its source is set to
                // Unknown; Convert.ToInt64 keeps the comparison independent of the numeric type
                // the provider returns.
                Assert.NotNull(querySql(profile, "select scenariouniqueid from scenario where id = 1"));
                Assert.NotNull(querySql(profile, "select versionuniqueid from scenario where id = 1"));
                Assert.Equal((long)ScenarioSourceType.Unknown, Convert.ToInt64(querySql(profile, "select source from scenario where id = 1")));
                Assert.Equal(24, new StorageVersionStore(profile.CreateNewSessionFactory()).GetCurrentStorageVersion());
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void ADatabaseWithoutTheAdminAccountIsMigrated()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = _profileUtils.CreateDBProfile(config, null, null, null);
            profile.Internal_EnsureDBExists(_fileManager);
            try
            {
                // The database is brought to 201608180000, and its admin account is then removed
                // before EnsureDBCompatible runs the remaining migrations.
                migrateTo(profile, 201608180000);
                executeSql(profile, "delete from users where login = 'admin'");

                profile.EnsureDBCompatible();

                Assert.Equal(DatabaseUpgradeManager.LATEST_STORAGE_VERSION, new StorageVersionStore(profile.CreateNewSessionFactory()).GetCurrentStorageVersion());
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void TheCloudRemovalDropsALeftOverCloudTable()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = _profileUtils.CreateDBProfile(config, null, null, null);
            profile.Internal_EnsureDBExists(_fileManager);
            try
            {
                migrateTo(profile, 201608010001);
                // A table named subscriptionrecord is planted after migration 201608010001.
                executeSql(profile, "create table subscriptionrecord (id integer primary key)");

                // Migrating to 201608180000 must drop it; SQLite lists tables in sqlite_master,
                // where none by that name must remain.
                migrateTo(profile, 201608180000);

                Assert.Equal(0L, Convert.ToInt64(querySql(profile, "select count(*) from sqlite_master where type = 'table' and name = 'subscriptionrecord'")));
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void AUserListedWithOthersInASessionCannotBeDeleted()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = migratedProfile(config);
            try
            {
                var sessionFactory = profile.CreateNewSessionFactory();
                // Three logins are listed in one session.
                newSession(sessionFactory, config, "ada", "grace", "alan");
                var users = new UserStore(sessionFactory);

                // Each listed login blocks deletion, whether it comes first, in the middle or
                // last.
                Assert.False(users.CanUserBeDeleted("grace"));
                Assert.False(users.CanUserBeDeleted("ada"));
                Assert.False(users.CanUserBeDeleted("alan"));
                // a login that is only part of a listed one
                Assert.True(users.CanUserBeDeleted("ace"));
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void ALockTakenUnderACommaDecimalCultureHoldsUnderADotDecimalCulture()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = migratedProfile(config);
            // The thread's culture is saved before the try, so the finally can restore it for
            // later tests.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                var sessionFactory = profile.CreateNewSessionFactory();
                var sessions = new SessionStore(sessionFactory);
                int first = newSession(sessionFactory, config, "ada");

                // The lock is taken under German number formatting, where the decimal separator is
                // a comma.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                sessions.AcquireAssessmentLock(first, "ada");
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // Under US formatting, with its dot decimal, another login must still find the
                // lock held.
                Assert.Throws<SessionLockedException>(() => sessions.AcquireAssessmentLock(first, "grace"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                profile.EnsureDBDeleted(_fileManager);
            }
        }

        [Fact]
        public void ACompetencyRecordedForAScenarioVersionWithoutARowIsReadBack()
        {
            var config = newConfig(DatabaseEngineType.SQLite);
            var profile = migratedProfile(config);
            try
            {
                var sessionFactory = profile.CreateNewSessionFactory();
                int sessionId = newSession(sessionFactory, config, "ada");
                // The scenario key 999, 1 has no scenario row in this database.
                var entry = new CompetencyEntry(DateTime.UtcNow, sessionId, new ScenarioKey(999, 1), new AssessableEntity("ada", "Lead"), "Competent", "Calm");
                // The entry is stored through the session's assessment update, with no history
                // items and an empty Guid list.
                new SessionStore(sessionFactory).UpdateSessionAssessment(sessionId, true, new[] { entry }, new List<HistoryItemDetails>(), new List<Guid>());

                var read = new CompetencyStore(sessionFactory).GetCompetenciesForSession(sessionId);

                Assert.Equal("Competent", Assert.Single(read).Competency);
                // With no row for its scenario version, the entry comes back with ScenarioKey.None
                // rather than the key it was stored with.
                Assert.Equal(ScenarioKey.None, read[0].ScenarioKey);
            }
            finally
            {
                profile.EnsureDBDeleted(_fileManager);
            }
        }
    }
}
