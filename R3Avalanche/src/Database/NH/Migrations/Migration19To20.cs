/*
 * Adds nullable duration, storefileinfo and datalength columns, fills them from existing rows,
 * moves each session's inline data text into file storage, then drops session.data and records
 * version 20 in the legacy storage version store. Up does nothing at all when that store already
 * reports version 20 or higher. The nested snapshot classes and their maps describe the scenario,
 * content, submission and session tables as they stand at this step. migrateUp registers those
 * maps, then hands each entity type to a per-row action. The order matters: columns are created
 * before they are filled, and session data is copied out before its column is removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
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
    /// <summary>
    /// TransactionBehavior.None means FluentMigrator does not wrap this migration in a transaction
    /// of its own.
    /// </summary>
    [Migration(201604130020, TransactionBehavior.None)]
    public class Migration19To20 : DatabaseMigration
    {
        /// <summary>
        /// VersionTo is also the threshold for the skip check in Up and the version written to the
        /// store at the end.
        /// </summary>
        public int VersionFrom
        {
            get { return 19; }
        }

        public int VersionTo
        {
            get { return 20; }
        }

        public string TargetVersionNickname
        {
            get { return "4.0"; }
        }

        #region Entity definition at this time in migration process

        /// <summary>
        /// Snapshot of a scenario row keyed by the pair scenarioid and vernumber. NHibernate
        /// composite ids need Equals and GetHashCode based on the key, so structure and duration
        /// take no part in equality. For example, id 2 and version 5 hash to (2*397)^5 = 794^5 =
        /// 799.
        /// </summary>
        public class DbScenario201604130020 : IEquatable<DbScenario201604130020>
        {
            public virtual int scenarioid { get; set; }
            public virtual int vernumber { get; set; }
            public virtual string structure { get; set; }
            public virtual double duration { get; set; }

            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            /// <summary>
            /// Object.Equals handles null on either side and otherwise calls the Equals(Object)
            /// override.
            /// </summary>
            public static bool operator ==(DbScenario201604130020 left, DbScenario201604130020 right) { return Object.Equals(left, right); }

            public static bool operator !=(DbScenario201604130020 left, DbScenario201604130020 right) { return !Object.Equals(left, right); }

            /// <summary>
            /// Assumes both arguments are non-null, which the two Equals overloads check before
            /// calling it.
            /// </summary>
            static bool EqualsInternal(DbScenario201604130020 left, DbScenario201604130020 right)
            {
                if (left.scenarioid != right.scenarioid) return false;
                if (left.vernumber != right.vernumber) return false;
                return true;
            }

            public virtual bool Equals(DbScenario201604130020 other)
            {
                if (Object.ReferenceEquals(null, other)) return false;
                if (Object.ReferenceEquals(this, other)) return true;
                return EqualsInternal(this, other);
            }

            public override bool Equals(Object obj)
            {
                if (Object.ReferenceEquals(null, obj)) return false;
                if (Object.ReferenceEquals(this, obj)) return true;
                // Requires the exact same runtime type, so an instance of a derived type never
                // equals a base instance.
                if (this.GetType() != obj.GetType()) return false;
                return EqualsInternal(this, (DbScenario201604130020)obj);
            }
        }

        /// <summary>
        /// The scenarioid property maps to the column "id", and together with vernumber it forms
        /// the composite key. duration and structure use their property names as column names.
        /// </summary>
        public class DbScenario201604130020Map : ClassMapping<DbScenario201604130020>
        {
            public DbScenario201604130020Map()
            {
                Table("scenario");

                ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map => map.Column("id"));
                    idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
                });

                Property(x => x.duration);
                Property(x => x.structure);
            }
        }

        public class DbContent201604130020 : DbFile201604130020 { }

        public class DbSubmission201604130020 : DbFile201604130020 { }

        /// <summary>
        /// Shared shape of content and submission rows, so updateDbFile can fill both through one
        /// method.
        /// </summary>
        public abstract class DbFile201604130020
        {
            public virtual string id { get; set; }
            public virtual string storefileinfo { get; set; }
            public virtual long datalength { get; set; }
        }

        public class DbContent201604130020Map : ClassMapping<DbContent201604130020>
        {
            public DbContent201604130020Map()
            {
                Table("content");

                // Assigned generator: ids are taken from existing rows and never generated, which
                // suits a pass that only updates.
                Id(x => x.id, map =>
                {
                    map.Generator(Generators.Assigned);
                    map.Column("id");
                });
                Property(x => x.storefileinfo, map => map.Column("storefileinfo"));
                Property(x => x.datalength, map => map.Column("datalength"));
            }
        }

        public class DbSubmission201604130020Map : ClassMapping<DbSubmission201604130020>
        {
            public DbSubmission201604130020Map()
            {
                Table("submission");

                Id(x => x.id, map =>
                {
                    map.Generator(Generators.Assigned);
                    map.Column("id");
                });
                Property(x => x.storefileinfo, map => map.Column("storefileinfo"));
                Property(x => x.datalength, map => map.Column("datalength"));
            }
        }

        public class DbSession201604130020
        {
            public virtual int id { get; set; }
            public virtual string data { get; set; }
        }

        public class DbSession201604130020Map : ClassMapping<DbSession201604130020>
        {
            public DbSession201604130020Map()
            {
                Table("session");

                Id(x => x.id, map =>
                {
                    map.Column("id");
                    map.Generator(Generators.Assigned);
                });
                Property(x => x.data, map =>
                {
                    map.Column("data");
                    // Lazy load keeps data out of the initial row fetch; it is read only when
                    // migrateSessionsUp touches it.
                    map.Lazy(true);
                });
            }
        }

        #endregion

        public override void Up()
        {
            // For example, a stored version of 20 or 21 returns here without any schema change.
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
            {
                return;
            }

            // The new columns are nullable so that existing rows accept them before migrateUp
            // fills in values.
            Create.Column("duration")
                .OnTable("scenario")
                .AsDouble()
                .Nullable();
            Create.Column("storefileinfo")
                .OnTable("submission")
                .AsString()
                .Nullable();
            Create.Column("datalength")
                .OnTable("submission")
                .AsInt64()
                .Nullable();
            Create.Column("storefileinfo")
                .OnTable("content")
                .AsString()
                .Nullable();
            Create.Column("datalength")
                .OnTable("content")
                .AsInt64()
                .Nullable();
            
            // Runs after the columns exist, so the snapshot maps can write them. It also runs
            // before the session data column is dropped, so that data can still be read.
            Execute.WithConnection(migrateUp);

            Delete.Column("data")
                .FromTable("session");

            // Records version 20 with the local current time, only after the schema and data steps
            // before it.
            Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(VersionTo, DateTime.Now));
        }


        #region Migration processing

        /// <summary>
        /// Maps are registered first. Then scenarios, content, submissions and sessions are
        /// processed in that order, each announced before its pass.
        /// </summary>
        private void migrateUp(IDbConnection databaseConnection, IDbTransaction dbTransaction)
        {
            SetMappings(new List<Type>
            {
                typeof(DbScenario201604130020Map),
                typeof(DbContent201604130020Map),
                typeof(DbSubmission201604130020Map),
                typeof(DbSession201604130020Map)
            });

            AppMigrationSettings.Announcer.Say("Updating scenarios to version 20");
            MigrateNhibernateEntitiesOfTypeWithAction2<DbScenario201604130020>(databaseConnection, dbTransaction, migrateScenariosUp);

            AppMigrationSettings.Announcer.Say("Updating content to version 20");
            MigrateNhibernateEntitiesOfTypeWithAction2<DbContent201604130020>(databaseConnection, dbTransaction, migrateContentUp);

            AppMigrationSettings.Announcer.Say("Updating storage to version 20");
            MigrateNhibernateEntitiesOfTypeWithAction2<DbSubmission201604130020>(databaseConnection, dbTransaction, migrateSubmissionsUp);

            AppMigrationSettings.Announcer.Say("Updating results to version 20");
            MigrateNhibernateEntitiesOfTypeWithAction2<DbSession201604130020>(databaseConnection, dbTransaction, migrateSessionsUp);
        }

        /// <summary>
        /// Deserializes the stored structure text and copies the main timeline region's duration
        /// into the new column.
        /// </summary>
        private void migrateScenariosUp(ISession session, DbScenario201604130020 scenario)
        {
            var scenarioStructure = (ScenarioStructure) SerializeUtils.FromText(scenario.structure);
            var mainRegion = scenarioStructure.GetScenarioRegion(ScenarioStructure.MAIN_TIMELINE_NAME);

            scenario.duration = mainRegion.Duration;

            session.Update(scenario);
        }

        /// <summary>
        /// Writes the session's data text to a temporary file and stores that file under the file
        /// id derived from the session id. It then clears data so the row no longer holds the text.
        /// </summary>
        private void migrateSessionsUp(ISession session, DbSession201604130020 avalancheSession)
        {
            var storageAdapter = StorageAdapterUtils.CreateStorageAdapterForDirectory(ProfileConstants.GetFileStorageDirectory(AppMigrationSettings.DatabaseProfile.ProfileConfig), AppMigrationSettings.CapabilityProvider, StorageContentCategory.SESSION, AppMigrationSettings.ServerOwnerName);
            var tempFilePath = FileUtils.GetTempFileName();

            File.WriteAllText(tempFilePath, avalancheSession.data);

            var fileLocation = SessionUtils.GetFileLocationForSession(avalancheSession.id);
            storageAdapter.SetContentStorage(fileLocation.FileId, tempFilePath, false);

            avalancheSession.data = null;
            session.Update(avalancheSession);
        }

        private void migrateSubmissionsUp(ISession session, DbSubmission201604130020 submission)
        {
            // A storage adapter is created for each row, scoped to the submission category in the
            // profile's file storage directory.
            var storageAdapter = StorageAdapterUtils.CreateStorageAdapterForDirectory(ProfileConstants.GetFileStorageDirectory(AppMigrationSettings.DatabaseProfile.ProfileConfig), AppMigrationSettings.CapabilityProvider, StorageContentCategory.SUBMISSION, AppMigrationSettings.ServerOwnerName);
            updateDbFile(session, StorageContentCategory.SUBMISSION, submission, storageAdapter);
        }

        private void migrateContentUp(ISession session, DbContent201604130020 content)
        {
            var storageAdapter = StorageAdapterUtils.CreateStorageAdapterForDirectory(ProfileConstants.GetFileStorageDirectory(AppMigrationSettings.DatabaseProfile.ProfileConfig), AppMigrationSettings.CapabilityProvider, StorageContentCategory.CONTENT, AppMigrationSettings.ServerOwnerName);
            updateDbFile(session, StorageContentCategory.CONTENT, content, storageAdapter);
        }

        /// <summary>
        /// storefileinfo is the serialized location built from category and row id. datalength is
        /// the stored content length the adapter reports for that same id.
        /// </summary>
        private static void updateDbFile(ISession session, StorageContentCategory contentCategory, DbFile201604130020 content, IContentStorage storageAdapter)
        {
            var fileLocation = new ContentFileStorageLocation(contentCategory, content.id);

            content.storefileinfo = fileLocation.ToFileInfo();
            content.datalength = storageAdapter.GetContentLength(content.id);

            session.Update(content);
        }

        #endregion
        public override void Down()
        {
        }
    }
}
