/*
 * Migration 201501010005 adds two non-null Guid columns to scenario, scenariouniqueid and
 * versionuniqueid, and first fills them with Guid.Empty. It then opens an NHibernate pass over
 * every scenario row through a local mapping that fixes the table shape at this version. In that
 * pass each row gets a scenario id taken from a substitutor and a fresh version id. The schema
 * steps must come before the data pass, because the mapping reads and writes the new columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FluentMigrator;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// TransactionBehavior.None stops the runner from wrapping this migration in its own
    /// transaction.
    /// </summary>
    [Migration(201501010005, TransactionBehavior.None)]
    public class Migration_AddScenarioUniqueIds : DatabaseMigration
    {
        /// <summary>
        /// A single instance answers GetSubstitution for every scenario row handled during one Up
        /// run.
        /// </summary>
        private readonly GuidSubstitutor<int> _scenarioIdSubstitutor = new GuidSubstitutor<int>();

        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");

            if (!Schema.Table("scenario").Column("scenariouniqueid").Exists())
            {
                // A NotNullable column added to a table that already has rows needs a value for
                // those rows. Guid.Empty is only a placeholder that migrateScenariosUp overwrites.
                Alter.Table("scenario")
                    .AddColumn("scenariouniqueid")
                    .AsGuid()
                    .NotNullable()
                    .SetExistingRowsTo(Guid.Empty);
            }

            if (!Schema.Table("scenario").Column("versionuniqueid").Exists())
            {
                Alter.Table("scenario")
                    .AddColumn("versionuniqueid")
                    .AsGuid()
                    .NotNullable()
                    .SetExistingRowsTo(Guid.Empty);
            }

            // Queued after the column expressions, so migrateUp runs once both columns exist and
            // receives the migration's connection and transaction.
            Execute.WithConnection(migrateUp);
        }

        private void migrateUp(IDbConnection databaseConnection, IDbTransaction dbTransaction)
        {
            // Registers only the migration-local snapshot map, so NHibernate sees the scenario
            // table as this migration describes it.
            SetMappings(new List<Type>
            {
                typeof (DbScenario201501010005Map)
            });

            AppMigrationSettings.Announcer.Say("Updating scenarios with scenario unique ids");
            // migrateScenariosUp is passed in as the action applied to each DbScenario201501010005
            // entity.
            MigrateNhibernateEntitiesOfTypeWithAction2<DbScenario201501010005>(databaseConnection, dbTransaction, migrateScenariosUp);
        }

        private void migrateScenariosUp(ISession session, DbScenario201501010005 scenario)
        {
            // Keyed on scenarioid only. Rows (7, 1) and (7, 2) both take their value from
            // GetSubstitution(7).
            scenario.scenariouniqueid = _scenarioIdSubstitutor.GetSubstitution(scenario.scenarioid);
            // A new Guid for every row. Rows (7, 1) and (7, 2) therefore end up with two different
            // versionuniqueid values.
            scenario.versionuniqueid = Guid.NewGuid();

            session.Update(scenario);
        }

        public override void Down()
        {
        }


        /// <summary>
        /// Entity snapshot of the scenario table for this migration. Its properties are virtual so
        /// NHibernate can proxy them. Because the entity is its own composite key, equality
        /// compares all four fields.
        /// </summary>
        public class DbScenario201501010005 : IEquatable<DbScenario201501010005>
        {
            public virtual int scenarioid { get; set; }
            public virtual int vernumber { get; set; }
            public virtual Guid scenariouniqueid { get; set; }
            public virtual Guid versionuniqueid { get; set; }

            private static bool EqualsInternal(DbScenario201501010005 left, DbScenario201501010005 right)
            {
                return left.scenarioid == right.scenarioid
                    && left.vernumber == right.vernumber
                    && left.scenariouniqueid.Equals(right.scenariouniqueid)
                    && left.versionuniqueid.Equals(right.versionuniqueid);
            }

            public virtual bool Equals(DbScenario201501010005 other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return EqualsInternal(this, other);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Requires the exact same runtime type, so a subclass instance never equals a base
                // instance.
                return GetType() == obj.GetType() && EqualsInternal(this, (DbScenario201501010005)obj);
            }

            /// <summary>
            /// Hashes only the key fields, so objects that are equal always hash alike. For
            /// example, scenarioid 3 and vernumber 2 give 1191 ^ 2 = 1189. The multiplication wraps
            /// on overflow in the default unchecked context.
            /// </summary>
            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            public static bool operator ==(DbScenario201501010005 left, DbScenario201501010005 right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(DbScenario201501010005 left, DbScenario201501010005 right)
            {
                return !object.Equals(left, right);
            }
        }

        public class DbScenario201501010005Map : ClassMapping<DbScenario201501010005>
        {
            public DbScenario201501010005Map()
            {
                Table("scenario");

                // The key is the pair (id, vernumber). The property scenarioid maps to the column
                // named "id".
                ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map => { map.Column("id"); });
                    idmap.Property(x => x.vernumber, map => { map.Column("vernumber"); });
                });

                Property(x => x.scenariouniqueid, map => { map.Column("scenariouniqueid"); });
                Property(x => x.versionuniqueid, map => { map.Column("versionuniqueid"); });
            }
        }
    }
}
