/*
 * Gives every scenario row a scenario-wide identifier, a per-version identifier and an unknown
 * source, then records storage version 24. Up does nothing when the legacy storage version is
 * already 24 or later. Otherwise it queues migrateUp and then the version update, and
 * FluentMigrator runs them in that order on the same connection with no wrapping transaction.
 * migrateUp maps the scenario table through the nested entity and mapping classes and reads the
 * distinct scenario ids. For each id it loads all versions and rewrites them in one NHibernate
 * session, which it flushes at the end.
 */
using System;
using System.Collections.Generic;
using FluentMigrator;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// logic:
    /// for each distinct scenario id a new unique guid is created and shared by all its versions,
    /// every version gets its own unique guid and the source is set to unknown.
    /// </summary>
    [Migration(201604130024L, TransactionBehavior.None)]
    public class Migration23To24 : DatabaseMigration
    {
        /// <summary>
        /// Row of the scenario table keyed by the pair (scenarioid, vernumber). Equality and
        /// hashing use only that pair, as NHibernate needs for a composite id, and the properties
        /// are virtual so NHibernate can proxy them.
        /// </summary>
        public class DbScenario201604130024:IEquatable<DbScenario201604130024>
        {
            public virtual int scenarioid { get; set; }
            public virtual int vernumber { get; set; }

            // ReSharper disable UnusedAutoPropertyAccessor.Local
            // used by NHibernate
            public virtual string structure { get; set; }
            public virtual ScenarioSourceType source { get; set; }
            public virtual Guid scenariouniqueid { get; set; }
            public virtual Guid versionuniqueid { get; set; }
            public DbScenario201604130024()
            {
            }
            // ReSharper restore UnusedAutoPropertyAccessor.Local

            static bool EqualsInternal(DbScenario201604130024 left, DbScenario201604130024 right)
            {
                // Two rows are equal when both key parts match, and the other columns are ignored.
                return left.scenarioid == right.scenarioid && left.vernumber == right.vernumber;
            }

            public virtual bool Equals(DbScenario201604130024 other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return EqualsInternal(this, other);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // Instances of different runtime types never compare equal, even when their keys
                // match.
                return GetType() == obj.GetType() && EqualsInternal(this, (DbScenario201604130024)obj);
            }

            /// <summary>
            /// Mixes both key parts: scenarioid 2 and vernumber 3 give 794 ^ 3 = 793, and equal
            /// keys always give equal hashes.
            /// </summary>
            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            public static bool operator ==(DbScenario201604130024 left, DbScenario201604130024 right)
            {
                // object.Equals handles null on either side before it calls the overridden Equals.
                return object.Equals(left, right);
            }

            public static bool operator !=(DbScenario201604130024 left, DbScenario201604130024 right)
            {
                return !object.Equals(left, right);
            }
        }

        public class DbScenario201604130024Map : ClassMapping<DbScenario201604130024>
        {
            public DbScenario201604130024Map()
            {
                Table("scenario");
                // The key spans two columns, id (exposed as scenarioid) and vernumber, so each
                // version is its own row.
                ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map => map.Column("id"));
                    idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
                });

                Property(x => x.structure);
                Property(x => x.source);
                Property(x => x.scenariouniqueid);
                Property(x => x.versionuniqueid);
            }
        }

        public int VersionFrom { get { return 23; } }

        public int VersionTo { get { return 24; } }

        public string TargetVersionNickname
        {
            get{return "4.0d";}
        }

        public override void Up()
        {
            // If the legacy store is already at version 24 or later, nothing is queued, so neither
            // the data rewrite nor the version update runs.
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
                return;

            Execute.WithConnection(migrateUp);

            // Queued after migrateUp, so the stored version moves to 24 only after the rewrite has
            // run.
            Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(this.VersionTo, DateTime.Now));
        }

        void migrateUp(System.Data.IDbConnection dbConnection, System.Data.IDbTransaction dbTransaction)
        {
            var mappedTypes = new List<Type> { typeof(DbScenario201604130024Map) };
            
            using (var nhibSession = GetNHibernateSession<DbScenario201604130024>(dbConnection, mappedTypes))
            {
                var criteria = nhibSession.CreateCriteria<DbScenario201604130024>();
                // Selects each scenario id once, however many versions it has.
                criteria.SetProjection(Projections.Distinct(Projections.Property("scenarioid")));
                var scenarioIds = criteria.List<Int32>();

                foreach (var scenid in scenarioIds)
                {
                    // One guid per scenario id, created before the inner loop so that every
                    // version of that scenario gets the same value.
                    Guid newScenUniqueId = Guid.NewGuid();
                    var criteriaByScenarioId = nhibSession.CreateCriteria<DbScenario201604130024>();
                    criteriaByScenarioId.Add(Restrictions.Eq("scenarioid", scenid));
                    var scenarios = criteriaByScenarioId.List<DbScenario201604130024>();

                    foreach (var scenario in scenarios)
                    {
                        // Announces once per row, not once per run.
                        AppMigrationSettings.Announcer.Say("Updating scenarios to version 24");
                        scenario.source = ScenarioSourceType.Unknown;
                        scenario.scenariouniqueid = newScenUniqueId;
                        // A fresh guid per row, so a scenario with versions 1 and 2 ends up with
                        // one shared scenariouniqueid and two different versionuniqueids.
                        scenario.versionuniqueid = Guid.NewGuid();

                        nhibSession.Update(scenario);
                    }
                }

                // Writes any pending updates before the session is disposed at the end of the
                // using block.
                nhibSession.Flush();
            }

        }

        public override void Down()
        {
        }
    }
}
