/*
 * Adds user name, provider source and disabled columns to the users table and fills the first
 * three for existing users, then records storage version 25. Up queues the column creations before
 * the data step, so the mapped columns exist when migrateUp loads users, and it queues the version
 * update last. migrateUp registers the user mapping and passes migrateUsersUp to a shared helper
 * as the action to run for each user.
 */
using System;
using System.Collections.Generic;
using FluentMigrator;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// logic:
    /// adds user name and provider source columns,
    /// existing users get their login as user name and the provider source is set to 'unknown'
    /// </summary>
    [Migration(201604130025L, TransactionBehavior.None)]
    public class Migration24To25 : DatabaseMigration
    {
        /// <summary>
        /// Minimal view of a users row, keyed by login and holding only the columns this step
        /// writes.
        /// </summary>
        public class DbUser201604130025
        {
            public virtual String login { get; set; }
            public virtual String username { get; set; }

            public virtual ProviderSourceTypes providersourcetype { get; set; }
            public virtual String providersourceid { get; set; }
        }

        public class DbUser201604130025Map : ClassMapping<DbUser201604130025>
        {
            public DbUser201604130025Map()
            {
                Table("users");
                // The Assigned generator means login is the existing key value and NHibernate
                // never generates it.
                Id(x => x.login, idmap => { idmap.Generator(NHibernate.Mapping.ByCode.Generators.Assigned); idmap.Column("login"); });

                Property(x => x.username);
                Property(x => x.providersourcetype);
                Property(x => x.providersourceid);
            }
        }

        public int VersionFrom { get { return 24; } }

        public int VersionTo { get { return 25; } }

        public string TargetVersionNickname
        {
            get{return "4.0e";}
        }

        public override void Up()
        {
            // When the legacy store is already at version 25 or later, every step is skipped,
            // including the column creation.
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
                return;

            // Nullable, because existing rows have no value when the column is added.
            Create.Column("username").OnTable("users").AsString().Nullable();
            Create.Column("providersourcetype").OnTable("users").AsInt32().Nullable();
            Create.Column("providersourceid").OnTable("users").AsString().Nullable();
            Create.Column("disabled").OnTable("users").AsBoolean().Nullable();

            Execute.WithConnection(migrateUp);

            Execute.WithConnection((dbConnection, dbTransaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(this.VersionTo, DateTime.Now));
        }

        void migrateUp(System.Data.IDbConnection dbConnection, System.Data.IDbTransaction dbTransaction)
        {
            SetMappings(new List<Type>() { typeof(DbUser201604130025Map) });

            this.MigrateNhibernateEntitiesOfTypeWithAction2<DbUser201604130025>(dbConnection, dbTransaction, migrateUsersUp);
        }

        /// <summary>
        /// Each user's login becomes the user name, so login admin gets username admin; the
        /// provider source becomes Unknown and its id is cleared.
        /// </summary>
        private void migrateUsersUp(NHibernate.ISession session, DbUser201604130025 user)
        {
            //this is simple hack for now, we just set it to unknown source
            user.username = user.login;
            user.providersourcetype = ProviderSourceTypes.Unknown;
            user.providersourceid = null;

            // Saves the changes through the session that the helper supplies.
            session.Update(user);
        }

        public override void Down()
        {
        }
    }
}
