/*
 * Moves each scenario version's structure and assessment text out of the scenario table into file
 * content storage, then drops both columns and records storage version 26. Up registers the
 * scenario mapping and queues, in order, migrateUp, the two column deletions and the version
 * update, so the text is copied before its columns disappear. migrateUp loads every scenario row
 * and builds two storage adapters over the profile's file storage directory, one for structures
 * and one for assessments. For each row it writes both texts to locations derived from the row's
 * (id, version) key, then clears them on the row. setContentStorage does the conversion of each
 * text and hands it to storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FluentMigrator;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Types.StorageAdapters;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201604130026L, TransactionBehavior.None)]
    public class Migration25To26 : DatabaseMigration
    {
        /// <summary>
        /// Scenario row keyed by (scenarioid, vernumber) that holds only the two text columns being
        /// moved; equality and hashing use the key pair alone.
        /// </summary>
        public class DbScenario201604130026 : IEquatable<DbScenario201604130026>
        {
            public virtual Int32 scenarioid { get; set; }
            public virtual Int32 vernumber { get; set; }

            // ReSharper disable UnusedAutoPropertyAccessor.Local
            // used by NHibernate
            public virtual String assessguide { get; set; }
            public virtual String structure { get; set; }
            // ReSharper restore UnusedAutoPropertyAccessor.Local

            static bool EqualsInternal(DbScenario201604130026 left, DbScenario201604130026 right)
            {
                return left.scenarioid == right.scenarioid && left.vernumber == right.vernumber;
            }

            public virtual bool Equals(DbScenario201604130026 other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return EqualsInternal(this, other);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Different runtime types never compare equal.
                return GetType() == obj.GetType() && EqualsInternal(this, (DbScenario201604130026)obj);
            }

            /// <summary>
            /// For example, scenarioid 1 and vernumber 2 give 397 ^ 2 = 399.
            /// </summary>
            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            public static bool operator ==(DbScenario201604130026 left, DbScenario201604130026 right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(DbScenario201604130026 left, DbScenario201604130026 right)
            {
                return !object.Equals(left, right);
            }
        }

        public class DbScenario201604130026Map : ClassMapping<DbScenario201604130026>
        {
            public DbScenario201604130026Map()
            {
                Table("scenario");
                // Same two-column key as the scenario table, id and vernumber.
                ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map => map.Column("id"));
                    idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
                });

                Property(x => x.assessguide, map => map.Column("assessguide"));
                Property(x => x.structure, map => map.Column("structure"));
            }
        }

        public int VersionFrom { get { return 25; } }

        public int VersionTo { get { return 26; } }

        public string TargetVersionNickname
        {
            get{return "4.0f";}
        }

        public override void Up()
        {
            // If the store is already at version 26 or later, nothing is queued, so the columns
            // stay and no files are written.
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
                return;

            SetMappings(new List<Type> { typeof(DbScenario201604130026Map) });

            Execute.WithConnection(migrateUp);

            // Queued after migrateUp, and FluentMigrator runs queued expressions in order; in the
            // reverse order the text would be dropped before it is copied.
            Delete.Column("structure").FromTable("scenario");
            Delete.Column("assessguide").FromTable("scenario");

            Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(this.VersionTo, DateTime.Now));
        }

        void migrateUp(System.Data.IDbConnection dbConnection, System.Data.IDbTransaction dbTransaction)
        {
            using (var nhibSession = GetNHibernateSession<DbScenario201604130026>(dbConnection, new List<Type>{ typeof(DbScenario201604130026Map) }))
            {
                // Both adapters share this directory and differ only in content category.
                var contentFileDirectory = ProfileConstants.GetFileStorageDirectory(AppMigrationSettings.DatabaseProfile.ProfileConfig);
                var scenarios = nhibSession.CreateCriteria<DbScenario201604130026>().List<DbScenario201604130026>();
                var structureAdapter = StorageAdapterUtils.CreateStorageAdapterForDirectory(contentFileDirectory, AppMigrationSettings.CapabilityProvider, StorageContentCategory.ScenarioStructure, AppMigrationSettings.ServerOwnerName);
                var assessAdapter = StorageAdapterUtils.CreateStorageAdapterForDirectory(contentFileDirectory, AppMigrationSettings.CapabilityProvider, StorageContentCategory.ScenarioAssessments, AppMigrationSettings.ServerOwnerName);

                foreach (var scenario in scenarios)
                {
                    AppMigrationSettings.Announcer.Say("Updating scenarios to version 26");

                    // The key determines both file locations, so each version gets its own
                    // structure file and assessment file.
                    var key = new ScenarioKey(scenario.scenarioid, scenario.vernumber);

                    var filLocation = ScenarioUtils.GetStructureLocation(key);
                    setContentStorage(scenario.structure, structureAdapter, filLocation);
                    var assessmentfilLocation = ScenarioUtils.GetAssessmentLocation(key);
                    setContentStorage(scenario.assessguide, assessAdapter, assessmentfilLocation);

                    // Cleared once the text has been handed to storage, because the columns are
                    // dropped right after this step.
                    scenario.structure = null;
                    scenario.assessguide = null;

                    nhibSession.Update(scenario);
                }
            }

        }

        /// <summary>
        /// Turns stored text into a file and hands it to the adapter under the location's file id.
        /// Null or empty text is skipped, so rows without content get no file. Otherwise
        /// SerializeUtils.FromText parses the text and SerializeUtils.ToFile writes the result into
        /// a fresh temp file, whose path SetContentStorage receives.
        /// </summary>
        static void setContentStorage(String objText, IContentStorage structureAdapter, ContentFileStorageLocation fileLocation)
        {
            if (String.IsNullOrEmpty(objText)) return;
            var tempFileName = FileUtils.GetTempFileName();
            var obj = SerializeUtils.FromText(objText);
            SerializeUtils.ToFile(tempFileName, obj);
            structureAdapter.SetContentStorage(fileLocation.FileId, tempFileName, false);
        }

        public override void Down()
        {
        }
    }
}
