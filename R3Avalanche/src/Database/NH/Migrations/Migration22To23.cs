/*
 * Adds a contentusage table that links content rows to the scenario versions that reference them,
 * then fills it from existing scenarios. Up creates the table, its two foreign keys and its index,
 * then runs a pass over stored scenarios through NHibernate, using the entity and mapping classes
 * nested here. For each scenario, the serialized structure, features and startup script are turned
 * back into objects. GetAllUsedContentIds gathers their content ids, and
 * DoFullUpdateContentUsageOfScenario replaces that scenario's usage rows. The storage version is
 * set to 23 last, and the whole migration is skipped when the legacy storage version is already 23
 * or higher.
 */
using FluentMigrator;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace R3.Avalanche.Database.NH.Migrations
{

    /// <summary>
    /// TransactionBehavior.None keeps FluentMigrator from wrapping this migration in its own
    /// transaction.
    /// </summary>
    [Migration(201604130023, TransactionBehavior.None)]
    public class Migration22To23 : DatabaseMigration
    {
        public int VersionFrom
        {
            get { return 22; }
        }

        public int VersionTo
        {
            get { return 23; }
        }

        public string TargetVersionNickname
        {
            get { return "4.0c"; }
        }

        public override void Up()
        {
            // Storage already at version 23 or later skips both the schema changes and the data
            // pass. VersionTo is 23, so a legacy version of 22 proceeds and 23 returns at once.
            if (AppMigrationSettings.LegacyStorageVersion >= VersionTo)
            {
                return;
            }

            // uid keys each usage row. content and the scenarioid/vernumber pair point at the
            // content and scenario rows, matching DbContent201604130023Map and
            // DbContentUsage201604130023Map below.
            Create.Table("contentusage")
                .WithColumn("uid").AsGuid().NotNullable().PrimaryKey()
                .WithColumn("content").AsString(255).NotNullable()
                .WithColumn("scenarioid").AsInt32().NotNullable()
                .WithColumn("vernumber").AsInt32().NotNullable();

            Create.ForeignKey("FK47C1A9F54127F50E")
                .FromTable("contentusage").ForeignColumn("content")
                .ToTable("content").PrimaryColumn("id");

            // The column order scenarioid, vernumber pairs with id, vernumber on scenario, the
            // same order as the composite id in DbScenario201604130023Map.
            Create.ForeignKey("FK47C1A9F5B3A815A6")
                .FromTable("contentusage").ForeignColumns("scenarioid", "vernumber")
                .ToTable("scenario").PrimaryColumns("id", "vernumber");

            // Uses the same index name as the content many-to-one in the usage mapping, so the
            // schema and the mapping agree.
            Create.Index("db_contentusage_idx_content").OnTable("contentusage").OnColumn("content");

            // The expressions execute in the order they were added, so this runs after the table,
            // keys and index above exist; the usage rows written there need them.
            Execute.WithConnection(migrateUp);

            // This is recorded after the data step, so the guard at the top of Up skips this
            // migration only once the scenario pass has run.
            Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(VersionTo, DateTime.Now));
        }

        private void migrateUp(IDbConnection dbConnection, IDbTransaction dbTransaction)
        {
            AppMigrationSettings.Announcer.Say("Updating scenarios to version 23");
            // Supplies the three nested mappings for the pass below, so scenario, content and
            // usage rows are read and written through these version-23 shapes.
            SetMappings(new List<Type>
            {
                typeof(DbScenario201604130023Map),
                typeof(DbContent201604130023Map),
                typeof(DbContentUsage201604130023Map)
            });
            // migrateScenariosUp is handed over as the per-scenario action, which takes a session
            // and one DbScenario201604130023.
            this.MigrateNhibernateEntitiesOfTypeWithAction2<DbScenario201604130023>(dbConnection, dbTransaction, migrateScenariosUp);
        }

        private void migrateScenariosUp(ISession session, DbScenario201604130023 scenario)
        {
            // An exception from deserializing the structure is not caught here, unlike the details
            // below. A null structure is passed on, and GetAllUsedContentIds skips it.
            ScenarioStructure structure = (ScenarioStructure)SerializeUtils.FromText(scenario.structure);
            // ExtractScenarioDetails returns null on any failure, and GetAllUsedContentIds then
            // collects ids only from the structure.
            string[] usedContentIds = GetAllUsedContentIds(ExtractScenarioDetails(scenario), structure) ?? new string[0];
            DoFullUpdateContentUsageOfScenario(session, scenario, usedContentIds);
        }

        public override void Down()
        {
        }

        /// <summary>
        /// Replaces rather than adds: every existing usage row of the scenario is deleted first,
        /// then one row is saved per id that names an existing content row. Ids with no matching
        /// content are dropped, so a stale id never breaks the content foreign key. A duplicate id
        /// in the array yields two rows, each with its own generated uid. Example: ids [a, b] where
        /// only a exists leaves exactly one row, for a.
        /// </summary>
        public static void DoFullUpdateContentUsageOfScenario(ISession session, DbScenario201604130023 scenario, string[] used_content_ids)
        {
            // A null array acts as empty: the old rows are still deleted and none are added.
            used_content_ids = used_content_ids ?? new string[0];
            deleteAllContentUsageRelatedToScenario(session, scenario);
            foreach (string contentId in used_content_ids)
            {
                // Get looks the content up by its assigned string id and returns null when no row
                // has it.
                DbContent201604130023 content = session.Get<DbContent201604130023>(contentId);
                if (content != null)
                {
                    DbContentUsage201604130023 usage = new DbContentUsage201604130023();
                    usage.content = content;
                    // scenario_user supplies both the scenarioid and vernumber columns of the new
                    // row. The Guid generator fills uid on Save.
                    usage.scenario_user = scenario;
                    session.Save(usage);
                }
            }
        }

        private static void deleteAllContentUsageRelatedToScenario(ISession session, DbScenario201604130023 scenario)
        {
            ICriteria criteria = session.CreateCriteria<DbContentUsage201604130023>();
            // Comparing the many-to-one to an entity matches on its composite id, so only rows
            // with this scenarioid and vernumber are selected.
            criteria.Add(Restrictions.Eq("scenario_user", scenario));
            // Loads the matching rows, then deletes each one through the session.
            StructureUtils.Foreach<DbContentUsage201604130023>(criteria.List<DbContentUsage201604130023>(), session.Delete);
        }

        /// <summary>
        /// Deserializes the scenario's features and startup script text into objects and wraps them
        /// with the scenario's id and version. Any exception from either step is logged and yields
        /// null instead of reaching the caller.
        /// </summary>
        public static ScenarioDetails201604130023 ExtractScenarioDetails(DbScenario201604130023 sc)
        {
            try
            {
                ScenarioFeatures features = (ScenarioFeatures)SerializeUtils.FromText(sc.features);
                SimulationScript startupScript = (SimulationScript)SerializeUtils.FromText(sc.startupscript);
                return new ScenarioDetails201604130023(sc.scenarioid, sc.vernumber, features, startupScript);
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException("Error extracting scenario details from serialized format", ex);
            }
            return null;
        }

        /// <summary>
        /// Gathers content ids in this order: startup script, then features, then every
        /// ScenarioEvent's event contents, own content id and script in each structure region.
        /// Either argument may be null, and its part is then skipped; with both null the result is
        /// an empty array.
        /// </summary>
        public static string[] GetAllUsedContentIds(ScenarioDetails201604130023 details, ScenarioStructure structure)
        {
            Set<string> contentIds = new Set<string>();
            if (details != null)
            {
                // Script is never null here, since its getter creates an empty SimulationScript
                // when none was stored.
                contentIds.Include(details.Script.GetAllUsedContentIds());
                // A scenario stored without features reads them back as null; they name no content.
                if (details.Features != null)
                {
                    contentIds.Include(details.Features.GetAllUsedContentIds().ToArray());
                }
            }
            if (structure != null)
            {
                foreach (string regionName in structure.GetScenarioRegionNames())
                {
                    // Each region is cast to TimelineRegionBase to reach GetAllItems; a region of
                    // another type throws InvalidCastException.
                    foreach (ITimelineItem item in ((TimelineRegionBase)structure.GetScenarioRegion(regionName)).GetAllItems())
                    {
                        // Items that are not a ScenarioEvent give no content ids to this pass and
                        // are passed over.
                        ScenarioEvent scenarioEvent = item as ScenarioEvent;
                        if (scenarioEvent != null)
                        {
                            if (scenarioEvent.EventContents != null)
                            {
                                contentIds.Include(scenarioEvent.EventContents.GetAllUsedContentIds());
                            }
                            // Null and empty ids are both left out, so no blank id is later looked
                            // up as content.
                            if (!string.IsNullOrEmpty(scenarioEvent.ContentId))
                            {
                                contentIds.Include(scenarioEvent.ContentId);
                            }
                            contentIds.Include(scenarioEvent.Script.GetAllUsedContentIds());
                        }
                    }
                }
            }
            return contentIds.ToArray();
        }

        #region 23
        #region DbContentUsage
        /// <summary>
        /// One row per content id used by one scenario version; uid alone identifies the row.
        /// </summary>
        public class DbContentUsage201604130023
        {
            public virtual Guid uid { get; set; }
            public virtual DbContent201604130023 content { get; set; }
            public virtual DbScenario201604130023 scenario_user { get; set; }

            public DbContentUsage201604130023()
            {
            }
        }

        public class DbContentUsage201604130023Map : ClassMapping<DbContentUsage201604130023>
        {
            public DbContentUsage201604130023Map()
            {
                base.Table("contentusage");
                // The Guid generator creates uid when the entity is saved, which is why
                // DoFullUpdateContentUsageOfScenario never sets it.
                base.Id(x => x.uid, idmap =>
                {
                    idmap.Column("uid");
                    idmap.Generator(NHibernate.Mapping.ByCode.Generators.Guid);
                });
                base.ManyToOne(x => x.content, map =>
                {
                    map.Column("content");
                    map.NotNullable(true);
                    map.Index("db_contentusage_idx_content");
                });
                base.ManyToOne(x => x.scenario_user, map =>
                {
                    // The two columns take the parts of the scenario's composite id in order,
                    // scenarioid then vernumber.
                    map.Columns(
                        cmap => cmap.Name("scenarioid"), 
                        cmap => cmap.Name("vernumber"));
                });
            }
        }

        #endregion
        #region DbFile

        /// <summary>
        /// Holds the columns that a content row is mapped from; DbContent201604130023 is the only
        /// class here that derives from it.
        /// </summary>
        public abstract class DbFile201604130023
        {
            public virtual string id { get; set; }
            public virtual string category { get; set; }
            public virtual string description { get; set; }
            public virtual double duration { get; set; }
            public virtual string md5hash { get; set; }
            public virtual double timestamp { get; set; }
            public virtual int type { get; set; }
            public virtual string storefileinfo { get; set; }
            public virtual long datalength { get; set; }

            protected DbFile201604130023()
            {
            }
        }

        #endregion
        #region DbContent
        public class DbContent201604130023 : DbFile201604130023
        {

            public DbContent201604130023()
            {
            }
        }

        public class DbContent201604130023Map : ClassMapping<DbContent201604130023>
        {
            public DbContent201604130023Map()
            {
                base.Table("content");
                base.Id(x => x.id, map =>
                {
                    // With Assigned, the id is never generated: rows keep the string ids they were
                    // stored with, which is what session.Get looks up.
                    map.Generator(NHibernate.Mapping.ByCode.Generators.Assigned);
                    map.Column("id");
                });

                base.Property(x => x.category);
                base.Property(x => x.description);
                base.Property(x => x.duration);
                base.Property(x => x.md5hash, map =>
                {
                    map.Column("md5hash");
                    map.Index("db_content_idx__md5hash");
                    map.Length(450);
                });
                base.Property(x => x.timestamp);
                base.Property(x => x.type);
                base.Property(x => x.storefileinfo);
                base.Property(x => x.datalength);
            }
        }
        #endregion
        #region ScenarioDetails

        /// <summary>
        /// Holds a scenario's features and startup script along with its id and version; here it is
        /// used to reach their content ids. Its serialized form goes through Versioning under the
        /// ScenarioDetails type, with every key prefixed ScenarioDetails_.
        /// </summary>
        public class ScenarioDetails201604130023 : IHasScript, ISerializable
        {
            private int id;
            private int versionNumber;

            private ScenarioFeatures features;
            private ISimulationScript startupScript;
            private SimTypes.ScenarioElementKey key;

            public ScenarioDetails201604130023(int id, int versionNumber, ScenarioFeatures features, ISimulationScript startupScript)
            {
                this.id = id;
                this.versionNumber = versionNumber;
                this.features = features;
                this.startupScript = startupScript;
            }
            protected ScenarioDetails201604130023(SerializationInfo original_info, StreamingContext context)
            {
                // Reads through Versioning with the ScenarioDetails type, the same type
                // GetObjectData writes with, so data written for that type is read back by this
                // class.
                ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ScenarioDetails));
                this.id = info.GetInt32("ScenarioDetails_id");
                this.versionNumber = info.GetInt32("ScenarioDetails_versionNumber");
                features = (ScenarioFeatures)info.GetValue("ScenarioDetails_features", typeof(ScenarioFeatures), new ScenarioFeatures());
                startupScript = (ISimulationScript)info.GetValue("ScenarioDetails_startupScript", typeof(ISimulationScript));
            }
            public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
            {
                var info = Versioning.GetSerializer(original_info, context, typeof(ScenarioDetails));
                info.AddValue("ScenarioDetails_id", this.id);
                info.AddValue("ScenarioDetails_versionNumber", this.versionNumber);
                info.AddValue("ScenarioDetails_features", features);
                info.AddValue("ScenarioDetails_startupScript", startupScript);
            }
            // Basic interface
            public int Id
            {
                get { return id; }
                set { id = value; }
            }
            public ScenarioKey ScenarioKey
            {
                // This should be the only way to set the id and the versionnumber 
                set
                {
                    // Only a change of id or version resets Key; setting the same pair again does
                    // nothing. Example: with (5, 2) stored, setting (5, 3) updates versionNumber
                    // and rebuilds Key, while setting (5, 2) changes nothing. Setting Id or
                    // VersionNumber directly leaves Key unchanged.
                    if (id != value.ScenarioId || versionNumber != value.VersionNumber)
                    {
                        this.id = value.ScenarioId;
                        this.versionNumber = value.VersionNumber;
                        this.Key = SimTypes.ScenarioElementKey.CreateScenarioKey(value);
                    }
                }
                get { return new ScenarioKey(this.id, this.versionNumber); }
            }
            public SimTypes.ScenarioElementKey Key
            {
                get { return key; }
                set
                {
                    // Pushes the new parent key into the key of each feature and each startup
                    // script item, so their keys follow the scenario's.
                    key = value;
                    if (null != features)
                    {
                        foreach (IScenarioFeature feature in features)
                        {
                            feature.Key = SimTypes.ScenarioElementKey.CopyWithNewParent(key, feature.Key);
                        }
                    }
                    if (null != startupScript)
                    {
                        // The startup script is enumerated as a SimulationScript; any other
                        // ISimulationScript implementation makes this cast throw.
                        foreach (ISimEffect item in (SimulationScript)startupScript)
                        {
                            item.Key = SimTypes.ScenarioElementKey.CopyWithNewParent(key, item.Key);
                        }
                    }
                }
            }
            public int VersionNumber
            {
                get
                {
                    return versionNumber;
                }
                set
                {
                    versionNumber = value;
                }
            }
            // Get the features
            public virtual ScenarioFeatures Features
            {
                get
                {
                    return this.features;
                }
                set
                {
                    this.features = value;
                }
            }
            // get the script
            public ISimulationScript Script
            {
                get
                {
                    // Creates and stores an empty SimulationScript on the first read when none is
                    // set, so callers always get a script.
                    return this.startupScript ?? (this.startupScript = new SimulationScript());
                }
                set
                {
                    this.startupScript = value;
                }
            }
        }

        #endregion
        #region DbScenario

        /// <summary>
        /// A row of the scenario table as seen at version 23, identified by scenarioid and
        /// vernumber.
        /// </summary>
        public class DbScenario201604130023 : IEquatable<DbScenario201604130023>
        {
            public virtual int scenarioid { get; set; }
            public virtual int vernumber { get; set; }
            public virtual string startupscript { get; set; }
            public virtual string features { get; set; }
            public virtual string structure { get; set; }
            public virtual double duration { get; set; }

            public DbScenario201604130023()
            {
            }

            /// <summary>
            /// Equality uses only the two composite id parts; startupscript, features, structure
            /// and duration play no part.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCode("Equals.Fody", "1.6.2.0"), global::System.Diagnostics.DebuggerNonUserCode]
            private static bool EqualsInternal(DbScenario201604130023 left, DbScenario201604130023 right)
            {
                if (left.scenarioid != right.scenarioid)
                {
                    return false;
                }
                if (left.vernumber != right.vernumber)
                {
                    return false;
                }
                return true;
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Equals.Fody", "1.6.2.0"), global::System.Diagnostics.DebuggerNonUserCode]
            public virtual bool Equals(DbScenario201604130023 other)
            {
                if (ReferenceEquals(null, other))
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                return EqualsInternal(this, other);
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Equals.Fody", "1.6.2.0"), global::System.Diagnostics.DebuggerNonUserCode]
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // Requires identical runtime types before comparing ids, so an instance of a
                // derived type never equals a base instance.
                return GetType() == obj.GetType() && EqualsInternal(this, (DbScenario201604130023)obj);
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Equals.Fody", "1.6.2.0"), global::System.Diagnostics.DebuggerNonUserCode]
            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            public static bool operator ==(DbScenario201604130023 left, DbScenario201604130023 right)
            {
                // object.Equals returns true for two nulls and false for one null before calling
                // Equals(object), so == never throws on null.
                return object.Equals(left, right);
            }
            [global::System.CodeDom.Compiler.GeneratedCode("Equals.Fody", "1.6.2.0"), global::System.Diagnostics.DebuggerNonUserCode]
            public static bool operator !=(DbScenario201604130023 left, DbScenario201604130023 right)
            {
                return !object.Equals(left, right);
            }
        }


        public class DbScenario201604130023Map : ClassMapping<DbScenario201604130023>
        {
            public DbScenario201604130023Map()
            {
                base.Table("scenario");
                // The composite id maps scenarioid to column id and vernumber to column vernumber,
                // the pair that the usage foreign key references.
                base.ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map =>
                    {
                        map.Column("id");
                    });

                    idmap.Property(x => x.vernumber, map =>
                    {
                        map.Column("vernumber");
                    });
                });

                base.Property(x => x.duration);
                base.Property(x => x.structure);
            }
        }

        #endregion
        #endregion
    }
}
