/*
 * Moves each session's serialized assessment out of the session table into file-based content
 * storage, then drops the assessment column and records legacy storage version 27. Up queues three
 * steps in order: the data move run on the migration's connection, the column drop, and the
 * version update. The data move reads and updates sessions through an NHibernate mapping defined
 * inside this class that covers only the id and assessment columns. Each non-empty assessment is
 * parsed, written to a temporary file and handed to a storage adapter under a location derived
 * from the session id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FluentMigrator;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Migrations.Announcers;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Types.StorageAdapters;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// TransactionBehavior.None tells FluentMigrator not to wrap this migration in a transaction,
    /// so the data move, the column drop and the version update are not rolled back together if a
    /// later step fails.
    /// </summary>
    [Migration(201604130027, TransactionBehavior.None)]
    public class Migration26To27 : DatabaseMigration
    {
        public int VersionFrom => 26;

        public int VersionTo => 27;

        public string TargetVersionNickname => "4.0g";

        /// <summary>
        /// Nothing is queued when the recorded legacy storage version is already 27 or higher: for
        /// example 27 or 30 returns at once, while 26 runs all three steps.
        /// </summary>
        public override void Up()
        {
            // don't do anything for folks who skip directly to the new 
            // 5.0+ series
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
            {
                return;
            }

            Execute.WithConnection(migrateUp);
            // The drop is queued after the data move, so the column still exists while migrateUp
            // reads it; reversing these two steps would leave nothing to read.
            Delete.Column("assessment").FromTable("session");
            // The legacy storage version is only recorded after both the data move and the column
            // drop have run, so the early-return check in Up sees 27 only once that work
            // is done.
            Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(VersionTo, DateTime.Now));
        }

        private void migrateUp(IDbConnection dbConnection, IDbTransaction dbTransaction)
        {
            AppMigrationSettings.Announcer.Say("Applying database update 27");

            // Only the migration-local map is registered, so the query touches just the id and
            // assessment columns and not whatever the current session entity maps.
            SetMappings(new List<Type> { typeof(DbSession201604130027Map) });

            using (ISession session = GetNHibernateSession<DbSession201604130027>(dbConnection, new List<Type>() { typeof(DbSession201604130027Map) }))
            {
                var fileLocation = ProfileConstants.GetFileStorageDirectory(AppMigrationSettings.DatabaseProfile.ProfileConfig);
                var sessions = session.CreateCriteria<DbSession201604130027>()
                    .List<DbSession201604130027>();

                // One adapter, aimed at the profile's file storage directory and the assessment
                // content category, receives the files for every session in the loop.
                var assessmentStorage = StorageAdapterUtils.CreateStorageAdapterForDirectory(fileLocation, AppMigrationSettings.CapabilityProvider, StorageContentCategory.CONTENT_ASSESSMENT, AppMigrationSettings.ServerOwnerName); 

                int count = sessions.Count;
                int numUpdated = 0;
                foreach (DbSession201604130027 session201604130027 in sessions)
                {
                    // The counter is read before it is incremented, so with 3 sessions the
                    // messages read 0 of 3, 1 of 3 and 2 of 3.
                    AppMigrationSettings.Announcer.Write($"Updating session {numUpdated} of {count}", false);

                    // The destination depends only on the session id, so every session gets its
                    // own storage location.
                    var destLocation = SessionUtils.GetFileLocationForAssessment(session201604130027.id);
                    setContentStorage(session201604130027.assessment, assessmentStorage, destLocation);
                    // The text is cleared only after setContentStorage returns; if that call
                    // throws, the loop stops and later sessions keep their text.
                    session201604130027.assessment = null;
                    session.Update(session201604130027);

                    numUpdated++;
                }
            }
            AppMigrationSettings.Announcer.Say("Applying database update 27");

        }

        /// <summary>
        /// Null or empty text returns without writing anything, so that session gets no stored
        /// file. Otherwise the text is parsed into an object, written to a temporary file, and the
        /// adapter stores that file under the location's FileId.
        /// </summary>
        private static void setContentStorage(string objText, IContentStorage structureAdapter, ContentFileStorageLocation fileLocation)
        {
            if (String.IsNullOrEmpty(objText))
            {
                return;
            }

            var tempFile = FileUtils.GetTempFileName();

            var obj = SerializeUtils.FromText(objText);
            SerializeUtils.ToFile(tempFile, obj);

            structureAdapter.SetContentStorage(fileLocation.FileId, tempFile, false);

        }

        /// <summary>
        /// Left empty, so rolling back past this migration restores neither the column nor the
        /// moved data.
        /// </summary>
        public override void Down()
        {
        }


        /// <summary>
        /// Members are virtual so NHibernate can proxy the class, which the lazy assessment
        /// property depends on.
        /// </summary>
        public class DbSession201604130027
        {
	        public virtual int id { get; set; } // int(10) unsigned
	        public virtual string assessment { get; set; } // mediumtext
        }


        public class DbSession201604130027Map : ClassMapping<DbSession201604130027>
        {
            public const int MaxStringLengthForIndexedColumn = 450;

            public DbSession201604130027Map()
            {
                Table("session");
                // Assigned means NHibernate never generates ids here; every row already has its
                // id, and Update writes back to that same row.
                Id(x => x.id, map => { map.Column("id"); map.Generator(Generators.Assigned); });
                // Lazy(true) loads the large text column only when the property is first read.
                Property(x => x.assessment, map => { map.Column("assessment"); map.Lazy(true); });
            }

        }

    }


}
