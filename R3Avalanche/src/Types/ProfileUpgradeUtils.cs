/*
 * Moves a local installation's profile list from the old profile database file to the new one. It
 * runs only when the new file is missing and the old file exists. Each old record is read through
 * the legacy NHibernate mapping and recreated as a new profile with a fresh GUID alias and company
 * "Default". For Postgres profiles the database is renamed, and each profile directory is moved to
 * its new location. The old file is soft-deleted only after the loop finishes; an exception
 * part-way leaves it in place, and because the new file may already exist by then, a later call
 * would return early.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Type;
using R3.Avalanche.Server;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Obsolete]
    public class OldProfileDBConfigMap : ClassMapping<OldProfileDBConfig>
    {
        /// <summary>
        /// Legacy schema: the profile name is the assigned primary key, and the engine is stored as
        /// its enum name. The Configuration dictionary sits in a separate "Configuration" table,
        /// joined on profileconfigdb_id, with ProfileDataKey names as keys.
        /// </summary>
        public OldProfileDBConfigMap()
        {
            Table("ProfileDBConfig");
            Lazy(false);

            Id(x => x.DataProfileName, map => map.Generator(NHibernate.Mapping.ByCode.Generators.Assigned));
            Property(x => x.DatabaseEngine, map => map.Type<EnumStringType<OldDatabaseEngineType>>());
            Property(x => x.IsActive);

            //the configuration mapped as a string collection
            Map(x => x.Configuration, mapping =>
            {
                mapping.Table("Configuration");
                mapping.Cascade(Cascade.All | Cascade.DeleteOrphans);
                mapping.Lazy(NHibernate.Mapping.ByCode.CollectionLazy.Lazy);
                mapping.Key(map => map.Column("profileconfigdb_id"));
            },
            mapping => mapping.Element(elem =>
            {
                elem.Column("configKey");
                elem.Type<EnumStringType<ProfileDataKey>>();
            }),
            mapping => mapping.Element(elem =>
            {
                elem.Column("configValue");
            }));
        }
    }

	public static class ProfileUpgradeUtils
	{
		public static void PerformLocalProfileMigrationIfRequired(string applicationName)
		{
            var oldDBFileName = ProfileConstants.OLD_GetDefaultLocalProfileDBFile(applicationName);
            var newDBFileName = ProfileConstants.GetDefaultLocalProfileDBFile(applicationName);

            //if the new file exists, do nothing
            if (newDBFileName.Exists)
                return;

            //if the old file does not exists, do nothing
            if (!oldDBFileName.Exists)
                return;

            //------ perform migration       
            var sourceDBConfig = NHDBConfiguration.CreateSQLiteConfiguration(oldDBFileName.FullName);
            var sourceSessionFactory = NHibernateUtils.CreateSessionFactory(sourceDBConfig, false, typeof(OldProfileDBConfigMap));//the source database only stores data profile configs,so can map like this..

            // The target is a new SQLite file, so creating the first profile there writes into the
            // new location that the next call checks for existence.
            var targetConfig = NHDBConfiguration.CreateSQLiteConfiguration(newDBFileName.FullName);

            //construct a ProfileManager with the ability to create Profiles in the newly desired DB
            var profileManager = new ProfileManager { DbConfiguration = targetConfig };

            //read out all the profile information from the old Profile DB
            using (var session = sourceSessionFactory.OpenSession())
            {
                // Only the profile name and engine carry over. IsActive and the Configuration
                // dictionary are not copied into the new config.
                foreach (var oldConfig in session.CreateCriteria<OldProfileDBConfig>().List<OldProfileDBConfig>())
                {
                    //convert the old profile to a new ProfileDBConfig
                    var newConfig = new ProfileDBConfig();

                    newConfig.Alias = Guid.NewGuid().ToString();
                    newConfig.CompanyId = "Default";
                    newConfig.ProfileName = oldConfig.DataProfileName;
                    newConfig.ApplicationName = applicationName;
                    newConfig.ProfileStorageType = FileStorageRecordLocation.LocalFileSystem;
                    newConfig.DatabaseEngine = convertFromOldDBEngine(oldConfig.DatabaseEngine);
                    newConfig.DatabaseConnectionString = null;
                    newConfig.Cloud_ServiceId = null;

                    //create the new profile
                    newConfig = profileManager.CreateProfile(newConfig);

                    //if we are migrating to managed postgres
                    if (newConfig.DatabaseEngine == DatabaseEngineType.ManagedPostgres911)
                    {

                        // The new database name is generated from the new config and the old one
                        // from the legacy rules. The database on the localhost server is then
                        // renamed from the old name to the new one.
                        var oldDbNameGeneratedFromNewConfig = Postgres911DBProfile.GenerateDatabaseName(newConfig);   

                        var oldDBName = Postgres911DBProfile.OLD_GenerateDatabaseName(newConfig);
                        var newDBName = oldDbNameGeneratedFromNewConfig;

                        ManagedPostgres911Constants.RenameDatabase("localhost", 9111, "avalanche", "<managed-db-password>", oldDBName, newDBName);

                    }

                    //move the files
                    var fileSystem = new FileSystemRecordManager(null, null);

                    var oldProfileDirectory = ProfileConstants.OLD_GetProfileDirectory(newConfig);
                    var newProfileDirectory = ProfileConstants.GetProfileDirectory(newConfig);

                    // Deleting the target first clears the way for the move, and anything already
                    // in the new profile directory is discarded.
                    fileSystem.DirectoryDelete(newProfileDirectory);
                    fileSystem.DirectoryMove(oldProfileDirectory,newProfileDirectory);
                }
            }

            //here we can safely delete old DB file
            FileUtils.FileSoftDelete(oldDBFileName.FullName);
		}

        /// <summary>
        /// Any legacy engine value beyond the three mapped ones throws, which aborts the whole
        /// migration before the old file is deleted.
        /// </summary>
        private static DatabaseEngineType convertFromOldDBEngine(OldDatabaseEngineType databaseEngine)
        {
            switch (databaseEngine)
            {
                case OldDatabaseEngineType.ManagedSQLite: return DatabaseEngineType.SQLite_Local;
                case OldDatabaseEngineType.ManagedPostgres911: return DatabaseEngineType.ManagedPostgres911;
                case OldDatabaseEngineType.External: return DatabaseEngineType.ExternalJDBC;
                default: throw new ArgumentOutOfRangeException("databaseEngine");
            }
        }
	}

    public class OldProfileDBConfig
    {
        public virtual string DataProfileName { get; set; }
        public virtual OldDatabaseEngineType DatabaseEngine { get; set; }

        public virtual IDictionary<ProfileDataKey, string> Configuration { get; set; }

        public virtual bool IsActive { get; set; }

        /// <summary>
        /// Initialising the dictionary keeps Configuration non-null even for an instance whose map
        /// was never loaded.
        /// </summary>
        protected OldProfileDBConfig()
        {
            Configuration = new Dictionary<ProfileDataKey, string>();
        }
    }
}
