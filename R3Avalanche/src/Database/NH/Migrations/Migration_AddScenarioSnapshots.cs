/*
 * Adds a scenariosnapshot table and a session.scenariosnapshotid link, then rewrites existing rows
 * through NHibernate mappings of the tables as they stand at this migration. Up does nothing if
 * the snapshot table already exists; otherwise it creates the table, the column, two foreign keys
 * and three indexes, and then queues migrateUp to run on the migration's connection. migrateUp
 * registers the nested archive mappings, gives sessions a snapshot copied from their scenario
 * version, and only then moves each scenario's free-text objectives into its JSON custom data. The
 * nested entity and ClassMapping types exist so NHibernate can read and write those rows during
 * that step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using FluentMigrator;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using Newtonsoft.Json.Linq;
using R3.Avalanche.Client.Framework;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// TransactionBehavior.None tells FluentMigrator not to wrap this migration in its own
    /// transaction, so the schema steps and the data step below are not rolled back together as one
    /// unit.
    /// </summary>
    [Migration(201608010001, TransactionBehavior.None)]
    public class Migration_AddScenarioSnapshots : DatabaseMigration
    {
        public override void Up()
        {
            // The existence check guards the whole of Up, including the data step queued at its
            // end. If the table is already there, no column, key, index or row is touched.
            if (Schema.Table("scenariosnapshot").Exists())
            {
                return;
            }

            // Every text column gets the same large size argument, and every column except the key
            // is nullable. Rows are filled by the copy in migrateSessionsUp, which writes values
            // taken from a scenario version.
            Create.Table("scenariosnapshot")
                .WithColumn("id").AsGuid().NotNullable().PrimaryKey()
                .WithColumn("scenarioid").AsInt32().Nullable()
                .WithColumn("scenariover").AsInt32().Nullable()
                .WithColumn("scenariouniqueid").AsGuid().Nullable()
                .WithColumn("versionuniqueid").AsGuid().Nullable()
                .WithColumn("category").AsString(1000000000).Nullable()
                .WithColumn("frameworkid").AsString(1000000000).Nullable()
                .WithColumn("created").AsDouble().Nullable()
                .WithColumn("creator").AsString(1000000000).Nullable()
                .WithColumn("creatorfullname").AsString(1000000000).Nullable()
                .WithColumn("description").AsString(1000000000).Nullable()
                .WithColumn("exerciseaim").AsString(1000000000).Nullable()
                .WithColumn("exerciseobjectives").AsString(1000000000).Nullable()
                .WithColumn("exercisescope").AsString(1000000000).Nullable()
                .WithColumn("features").AsString(1000000000).Nullable()
                .WithColumn("groupmode").AsBoolean().Nullable()
                .WithColumn("hiddendesc").AsString(1000000000).Nullable()
                .WithColumn("name").AsString(1000000000).Nullable()
                .WithColumn("playersettings").AsString(1000000000).Nullable()
                .WithColumn("scenariotype").AsInt16().Nullable()
                .WithColumn("starttime").AsDouble().Nullable()
                .WithColumn("verdate").AsDouble().Nullable()
                .WithColumn("versynopsis").AsString(1000000000).Nullable()
                .WithColumn("duration").AsDouble().Nullable()
                .WithColumn("customdata").AsString(1000000000).Nullable();

            // The new column has to be nullable because existing sessions have no snapshot until
            // the data step links them.
            Alter.Table("session")
                .AddColumn("scenariosnapshotid").AsGuid().Nullable();

            // This is a two-column key: scenarioid and scenariover together must match one
            // scenario row's id and vernumber. That is the same pair the archive scenario mapping
            // uses as its composed id.
            Create.ForeignKey()
                .FromTable("scenariosnapshot")
                .ForeignColumns("scenarioid", "scenariover")
                .ToTable("scenario")
                .PrimaryColumns("id", "vernumber");

            // Each session may point at one snapshot row by its Guid id; the session table keeps
            // its own scenarioid and scenariover columns beside this one.
            Create.ForeignKey()
                .FromTable("session")
                .ForeignColumn("scenariosnapshotid")
                .ToTable("scenariosnapshot")
                .PrimaryColumn("id");

            // The index name matches the one declared for versionuniqueid in the archive scenario
            // mapping.
            Create.Index("db_scenario_idx__versionuniqueid")
                .OnTable("scenario")
                .OnColumn("versionuniqueid");
            Create.Index("db_scenariosnapshot_idx__scenarioid")
                .OnTable("scenariosnapshot")
                .OnColumn("scenarioid");
            Create.Index("db_scenariosnapshot_idx__scenariover")
                .OnTable("scenariosnapshot")
                .OnColumn("scenariover");
            
            // FluentMigrator runs expressions in the order they are added, so migrateUp runs after
            // the table, column and keys above exist, and its NHibernate writes can rely on them.
            Execute.WithConnection(migrateUp);
        }

        /// <summary>
        /// Sessions must be processed before scenarios. The session pass copies exerciseobjectives
        /// and customdata into each snapshot, and the scenario pass afterwards clears
        /// exerciseobjectives and rewrites customdata, so snapshots keep the text as it was before
        /// this migration.
        /// </summary>
        private void migrateUp(IDbConnection dbConnection, IDbTransaction dbTransaction)
        {
            // Writes a progress message through the migration announcer before any rows are
            // changed.
            AppMigrationSettings.Announcer.Say("Updating results to version 20");
            
            // mapping for previous version of the Session entity
            SetMappings(new List<Type>
            {
                typeof (DbScenario201608010001Map),
                typeof (DbScenarioSnapshot201608010001Map),
                typeof (DbSession201608010001Map),
                typeof (DbUser201608010001Map),
            });

            // Each call hands the base class the connection, the transaction and an action that
            // receives the open NHibernate ISession and one entity of the given archive type.
            MigrateNhibernateEntitiesOfTypeWithAction2(dbConnection, dbTransaction, new Action<ISession, DbSession201608010001>(migrateSessionsUp));
            
            MigrateNhibernateEntitiesOfTypeWithAction2(dbConnection, dbTransaction, new Action<ISession, DbScenario201608010001>(migrateScenarioUp));
        }

        /// <summary>
        /// avSession.scenario must be set, because the copy below reads its members directly. The
        /// snapshot is saved first and then attached to the session, so the session's update writes
        /// a key that already exists.
        /// </summary>
        private void migrateSessionsUp(ISession session, DbSession201608010001 avSession)
        {
            // Looks up the creator in the users table by login, which is that table's assigned
            // key. A missing user falls back to the login itself. Otherwise first and last name
            // are joined with one space, e.g. firstname "A" and lastname "B" give "A B".
            Func<string, string> getUserName = (string login) =>
            {
                var user = session.Get<DbUser201608010001>(login);
                return user == null
                    ? login
                    : user.firstname + " " + user.lastname;
            };

            // The lambda is invoked immediately on the session's scenario version. The snapshot
            // mapping uses an assigned generator, so the id must be a fresh Guid here. Setting
            // scenario fills the scenarioid and scenariover columns. Scenario members with no
            // snapshot column, such as imagedata, locked or startupscript, are not copied.
            var snapshot = new Func<DbScenario201608010001, DbScenarioSnapshot201608010001>(scenarioVersion =>
                new DbScenarioSnapshot201608010001
                {
                    id = Guid.NewGuid(),
                    scenariouniqueid = scenarioVersion.scenariouniqueid,
                    versionuniqueid = scenarioVersion.versionuniqueid,
                    scenario = scenarioVersion,
                    category = scenarioVersion.category,
                    frameworkid = scenarioVersion.frameworkid,
                    created = scenarioVersion.created,
                    creator = scenarioVersion.creator,
                    creatorfullname = getUserName(scenarioVersion.creator),
                    description = scenarioVersion.description,
                    exerciseaim = scenarioVersion.exerciseaim,
                    exerciseobjectives = scenarioVersion.exerciseobjectives,
                    exercisescope = scenarioVersion.exercisescope,
                    features = scenarioVersion.features,
                    groupmode = scenarioVersion.groupmode,
                    hiddendesc = scenarioVersion.hiddendesc,
                    name = scenarioVersion.name,
                    playersettings = scenarioVersion.playersettings,
                    scenariotype = scenarioVersion.scenariotype,
                    starttime = scenarioVersion.starttime,
                    verdate = scenarioVersion.verdate,
                    versynopsis = scenarioVersion.versynopsis,
                    duration = scenarioVersion.duration,
                    customdata = scenarioVersion.customdata
                }).Invoke(avSession.scenario);

            // Because the id is assigned rather than generated, Save needs no database round trip
            // to obtain a key.
            session.Save(snapshot);

            // The session mapping cascades all operations to this reference, so the update below
            // also reaches the snapshot.
            avSession.scenariosnapshot = snapshot;

            // Only the columns in the archive session mapping are written; other session columns
            // are left as they are.
            session.Update(avSession);
        }

        /// <summary>
        /// Turns the scenario's free-text objectives into ObjectivesV1ScenarioData inside its
        /// customdata JSON, then clears the text column. This runs after the session pass, so
        /// snapshots already hold the old text.
        /// </summary>
        private void migrateScenarioUp(ISession session, DbScenario201608010001 scenario)
        {
            // parse exerciseObjectives into CustomDataObject

            var objectivesText = scenario.exerciseobjectives;
            // The object is created and stored even when there is no objectives text, so
            // afterwards every processed scenario carries objectives custom data, possibly with an
            // empty list.
            var objCustomData = new ObjectivesV1ScenarioData();

            if (!string.IsNullOrWhiteSpace(objectivesText))
            {
                // Normalising "\r\n" and lone "\r" to "\n" lets any mix of line endings split
                // correctly. For example "1. Plan\r\n- Brief" gives the two lines "1. Plan" and "-
                // Brief".
                foreach (var line in objectivesText.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n'))
                {
                    // Blank or whitespace-only lines add no objective.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // Leading characters up to the first letter are dropped, removing
                        // numbering and bullets: "1. Plan" becomes "Plan" and "- Brief" becomes
                        // "Brief". A line with no letter at all, such as "42.", passes the blank
                        // check and is added with an empty description.
                        var txt = new string(line.SkipWhile(c => !char.IsLetter(c)).ToArray());

                        objCustomData.Objectives.Add(new ScenarioObjectiveV1
                        {
                            Description = txt
                        });
                    }
                }
            }

            // set custom data object
            var jobj = scenario.customdata != null
                ? JObject.Parse(scenario.customdata)
                : new JObject();

            // Existing customdata is parsed so that its other entries are kept, and a new JObject
            // is used when the column is null. JObject.Parse throws when the stored text is empty
            // or is not a JSON object.
            jobj.SetCustomData(objCustomData);

            // JObject.ToString writes indented JSON back into the column.
            scenario.customdata = jobj.ToString();
            // After this, the objectives exist only in customdata for this scenario version.
            scenario.exerciseobjectives = null;

            // Each scenario row, and so each version, is processed on its own, because the
            // mapping's key is the id and vernumber pair.
            session.SaveOrUpdate(scenario);
        }

        /// <summary>
        /// Down runs no steps, so rolling back past this migration leaves the table, the column and
        /// the rewritten data in place.
        /// </summary>
        public override void Down()
        {
        }

        #region Archive Class

        // user

        public class DbUser201608010001 : IEquatable<DbUser201608010001>
        {
            /// <summary>
            /// Assigned key of the users table; migrateSessionsUp looks users up by this value.
            /// </summary>
            public virtual string login { get; set; }

            public virtual string firstname { get; set; }

            public virtual string lastname { get; set; }

            /// <summary>
            /// Compares the three mapped values; object.Equals treats two nulls as equal.
            /// </summary>
            private static bool EqualsInternal(DbUser201608010001 left, DbUser201608010001 right)
            {
                return object.Equals(left.login, right.login)
                    && object.Equals(left.firstname, right.firstname)
                    && object.Equals(left.lastname, right.lastname);
            }

            public virtual bool Equals(DbUser201608010001 other)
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

            /// <summary>
            /// The GetType check means an instance is never equal to an object of a different
            /// runtime type, even a derived one with the same values.
            /// </summary>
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
                return GetType() == obj.GetType() && EqualsInternal(this, (DbUser201608010001)obj);
            }

            /// <summary>
            /// object.Equals handles null on either side before it calls the virtual Equals, so
            /// comparing with null never throws.
            /// </summary>
            public static bool operator ==(DbUser201608010001 left, DbUser201608010001 right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(DbUser201608010001 left, DbUser201608010001 right)
            {
                return !object.Equals(left, right);
            }
        }

        /// <summary>
        /// Maps only login, firstname and lastname of the users table; this is all the creator name
        /// lookup needs.
        /// </summary>
        public class DbUser201608010001Map : ClassMapping<DbUser201608010001>
        {
            public DbUser201608010001Map()
            {
                // table specifier
                Table("users");

                // login (assigned key)
                Id(x => x.login, idmap =>
                {
                    // Assigned means NHibernate never generates the key; the login value itself
                    // identifies the row.
                    idmap.Generator(Generators.Assigned);
                    idmap.Column("login");
                });

                // properties
                Property(x => x.firstname);
                Property(x => x.lastname);
            }
        }

        // scenario

        public class DbScenario201608010001 : IEquatable<DbScenario201608010001>
        {
            /// <summary>
            /// Mapped to the scenario table's id column, and paired with vernumber to form the
            /// row's key, so one id covers several versions.
            /// </summary>
            public virtual int scenarioid { get; set; }

            public virtual int vernumber { get; set; }

            public virtual bool active { get; set; }

            public virtual string category { get; set; }

            public virtual string frameworkid { get; set; }

            public virtual double created { get; set; }

            public virtual string creator { get; set; }

            public virtual string description { get; set; }

            public virtual string exerciseaim { get; set; }

            public virtual string exerciseobjectives { get; set; }

            public virtual string exercisescope { get; set; }

            public virtual string features { get; set; }

            public virtual bool groupmode { get; set; }

            public virtual string hiddendesc { get; set; }

            public virtual byte[] imagedata { get; set; }

            public virtual bool locked { get; set; }

            public virtual string name { get; set; }

            public virtual string playersettings { get; set; }

            public virtual short scenariotype { get; set; }

            public virtual bool sharingenabled { get; set; }

            public virtual double starttime { get; set; }

            public virtual string startupscript { get; set; }

            public virtual double verdate { get; set; }

            public virtual string versynopsis { get; set; }

            /// <summary>
            /// Filled from a formula rather than a column, so it is read on load and not written
            /// back.
            /// </summary>
            public virtual int latestversion { get; set; }

            public virtual double duration { get; set; }

            public virtual double lastmodifiedtime { get; set; }

            /// <summary>
            /// Mapped to the source column as a plain property.
            /// </summary>
            public virtual ScenarioSourceType source { get; set; }

            public virtual Guid scenariouniqueid { get; set; }

            public virtual Guid versionuniqueid { get; set; }

            public virtual string customdata { get; set; }

            public virtual string contentsyncinfo { get; set; }

            /// <summary>
            /// Compares every property value. imagedata is compared by content: two nulls are
            /// equal, null and non-null are not, and two arrays match only when they have the same
            /// bytes in the same order.
            /// </summary>
            private static bool EqualsInternal(DbScenario201608010001 left, DbScenario201608010001 right)
            {
                return left.scenarioid == right.scenarioid
                    && left.vernumber == right.vernumber
                    && left.active == right.active
                    && object.Equals(left.category, right.category)
                    && object.Equals(left.frameworkid, right.frameworkid)
                    && left.created == right.created
                    && object.Equals(left.creator, right.creator)
                    && object.Equals(left.description, right.description)
                    && object.Equals(left.exerciseaim, right.exerciseaim)
                    && object.Equals(left.exerciseobjectives, right.exerciseobjectives)
                    && object.Equals(left.exercisescope, right.exercisescope)
                    && object.Equals(left.features, right.features)
                    && left.groupmode == right.groupmode
                    && object.Equals(left.hiddendesc, right.hiddendesc)
                    && (left.imagedata == null
                        ? right.imagedata == null
                        : right.imagedata != null && left.imagedata.SequenceEqual(right.imagedata))
                    && left.locked == right.locked
                    && object.Equals(left.name, right.name)
                    && object.Equals(left.playersettings, right.playersettings)
                    && left.scenariotype == right.scenariotype
                    && left.sharingenabled == right.sharingenabled
                    && left.starttime == right.starttime
                    && object.Equals(left.startupscript, right.startupscript)
                    && left.verdate == right.verdate
                    && object.Equals(left.versynopsis, right.versynopsis)
                    && left.latestversion == right.latestversion
                    && left.duration == right.duration
                    && left.lastmodifiedtime == right.lastmodifiedtime
                    && object.Equals(left.customdata, right.customdata)
                    && object.Equals(left.contentsyncinfo, right.contentsyncinfo);
            }

            public virtual bool Equals(DbScenario201608010001 other)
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
                return GetType() == obj.GetType() && EqualsInternal(this, (DbScenario201608010001)obj);
            }

            /// <summary>
            /// Uses only the key pair, so equal objects, which share that pair, always hash alike.
            /// Example: scenarioid 2 and vernumber 3 give 2 * 397 = 794, and 794 ^ 3 = 793. The
            /// multiply wraps silently for large ids, because the default context is unchecked.
            /// </summary>
            public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
            public static bool operator ==(DbScenario201608010001 left, DbScenario201608010001 right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(DbScenario201608010001 left, DbScenario201608010001 right)
            {
                return !object.Equals(left, right);
            }
        }

        public class DbScenario201608010001Map : ClassMapping<DbScenario201608010001>
        {
            /// <summary>
            /// Maps the scenario table with the two-part key of id and vernumber; the snapshot and
            /// session mappings point at a row through that same pair.
            /// </summary>
            public DbScenario201608010001Map()
            {
                // table specifier
                Table("scenario");

                // primary key
                ComposedId(idmap =>
                {
                    // The property order here sets the key order that the two-column references in
                    // the snapshot and session mappings must follow.
                    idmap.Property(x => x.scenarioid, map => map.Column("id"));
                    idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
                });

                // properties
                Property(x => x.active, map =>
                {
                    map.Column("active");
                    // Index names in the mapping only describe the schema; this migration creates
                    // the versionuniqueid index itself in Up.
                    map.Index("db_scenario_idx__active");
                });
                Property(x => x.category, map => map.Column("category"));
                Property(x => x.contentsyncinfo, map => map.Column("contentsyncinfo"));
                Property(x => x.created, map => map.Column("created"));
                Property(x => x.creator, map => map.Column("creator"));
                Property(x => x.description, map => map.Column("description"));
                Property(x => x.exerciseaim, map => map.Column("exerciseaim"));
                Property(x => x.exerciseobjectives, map => map.Column("exerciseobjectives"));
                Property(x => x.exercisescope, map => map.Column("exercisescope"));
                Property(x => x.features, map => map.Column("features"));
                Property(x => x.groupmode, map =>
                {
                    map.Column("groupmode");
                    map.Index("db_scenario_idx__groupmode");
                });
                Property(x => x.hiddendesc, map => map.Column("hiddendesc"));
                Property(x => x.imagedata, map => map.Column("imagedata"));
                Property(x => x.locked, map =>
                {
                    map.Column("locked");
                    map.Index("db_scenario_idx__locked");
                });
                Property(x => x.name, map => map.Column("name"));
                Property(x => x.playersettings, map => map.Column("playersettings"));
                Property(x => x.scenariotype, map => map.Column("scenariotype"));
                Property(x => x.sharingenabled, map => map.Column("sharingenabled"));
                Property(x => x.starttime, map => map.Column("starttime"));
                Property(x => x.startupscript, map => map.Column("startupscript"));
                Property(x => x.verdate, map => map.Column("verdate"));
                Property(x => x.versynopsis, map => map.Column("versynopsis"));
                // The subquery finds the highest vernumber sharing this row's id. For example, if
                // id 7 has versions 1, 2 and 3, every one of those rows loads latestversion as 3.
                Property(x => x.latestversion, map => map.Formula("(SELECT MAX(S.vernumber) FROM scenario S WHERE S.id = id GROUP BY S.id)"));
                Property(x => x.duration, map => map.Column("duration"));
                Property(x => x.lastmodifiedtime, map => map.Column("lastmodifiedtime"));
                Property(x => x.source, map => map.Column("source"));
                Property(x => x.scenariouniqueid, map => map.Column("scenariouniqueid"));
                // Without a Column call, mapping-by-code uses the property name, here frameworkid,
                // as the column name.
                Property(x => x.frameworkid);
                Property(x => x.customdata);
                Property(x => x.versionuniqueid, map => {
                    map.Column("versionuniqueid");
                    map.Index("db_scenario_idx__versionuniqueid");
                });
            }
        }

        // scenario snapshot

        public class DbScenarioSnapshot201608010001
        {
            /// <summary>
            /// Assigned Guid key; callers must set it before saving.
            /// </summary>
            public virtual Guid id { get; set; }

            /// <summary>
            /// Points at one scenario version. The scenarioid and scenariover columns are taken
            /// from this reference and have no separate properties.
            /// </summary>
            public virtual DbScenario201608010001 scenario { get; set; }

            public virtual Guid scenariouniqueid { get; set; }

            public virtual Guid versionuniqueid { get; set; }

            public virtual string category { get; set; }

            public virtual string frameworkid { get; set; }

            public virtual double created { get; set; }

            public virtual string creator { get; set; }

            public virtual string creatorfullname { get; set; }

            public virtual string description { get; set; }

            public virtual string exerciseaim { get; set; }

            public virtual string exerciseobjectives { get; set; }

            public virtual string exercisescope { get; set; }

            public virtual string features { get; set; }

            public virtual bool groupmode { get; set; }

            public virtual string hiddendesc { get; set; }

            public virtual string name { get; set; }

            public virtual string playersettings { get; set; }

            public virtual short scenariotype { get; set; }

            public virtual double starttime { get; set; }

            public virtual double verdate { get; set; }

            public virtual string versynopsis { get; set; }

            public virtual double duration { get; set; }

            public virtual string customdata { get; set; }
        }

        /// <summary>
        /// Maps the table created in Up. Its columns match those created there, with scenarioid and
        /// scenariover supplied by the reference.
        /// </summary>
        public class DbScenarioSnapshot201608010001Map : ClassMapping<DbScenarioSnapshot201608010001>
        {
            public DbScenarioSnapshot201608010001Map()
            {
                // table specifier
                Table("scenariosnapshot");

                // primary key
                Id(x => x.id, map =>
                {
                    map.Generator(Generators.Assigned);
                    map.Column("id");
                });

                // reference to  old scenario version
                ManyToOne(x => x.scenario, map =>
                {
                    // The two columns must be listed in the same order as the scenario key, id
                    // then vernumber, so that scenarioid holds the id and scenariover holds the
                    // version.
                    map.Columns(
                        cmap => { cmap.Name("scenarioid"); cmap.Index("db_scenariosnapshot_idx__scenarioid"); },
                        cmap => { cmap.Name("scenariover"); cmap.Index("db_scenariosnapshot_idx__scenariover"); });
                });
                
                // properties
                Property(x => x.scenariouniqueid, map => map.Column("scenariouniqueid"));
                Property(x => x.versionuniqueid, map => map.Column("versionuniqueid"));
                Property(x => x.category, map => map.Column("category"));
                Property(x => x.created, map => map.Column("created"));
                Property(x => x.creator, map => map.Column("creator"));
                Property(x => x.creatorfullname, map => map.Column("creatorfullname"));
                Property(x => x.description, map => map.Column("description"));
                Property(x => x.exerciseaim, map => map.Column("exerciseaim"));
                Property(x => x.exerciseobjectives, map => map.Column("exerciseobjectives"));
                Property(x => x.exercisescope, map => map.Column("exercisescope"));
                Property(x => x.features, map => map.Column("features"));
                Property(x => x.groupmode, map => map.Column("groupmode"));
                Property(x => x.hiddendesc, map => map.Column("hiddendesc"));
                Property(x => x.name, map => map.Column("name"));
                Property(x => x.playersettings, map => map.Column("playersettings"));
                Property(x => x.scenariotype, map => map.Column("scenariotype"));
                Property(x => x.starttime, map => map.Column("starttime"));
                // Like frameworkid in the scenario mapping, these properties take their column
                // names from the property names.
                Property(x => x.verdate);
                Property(x => x.versynopsis);
                Property(x => x.duration);
                Property(x => x.customdata);
            }
        }

        // session

        public class DbSession201608010001
        {
            /// <summary>
            /// Assigned key from the session table; this mapping never generates session ids.
            /// </summary>
            public virtual int id { get; set; }

            public virtual DbScenario201608010001 scenario { get; set; }
            /// <summary>
            /// Backed by the scenariosnapshotid column that Up adds; it is null until
            /// migrateSessionsUp sets it.
            /// </summary>
            public virtual DbScenarioSnapshot201608010001 scenariosnapshot { get; set; }
        }

        /// <summary>
        /// Maps only the key and the two references of the session table, which is all the snapshot
        /// step reads or writes.
        /// </summary>
        public class DbSession201608010001Map : ClassMapping<DbSession201608010001>
        {
            public DbSession201608010001Map()
            {
                // table specifier
                Table("session");

                // id key
                Id(x => x.id, map =>
                {
                    map.Column("id");
                    map.Generator(Generators.Assigned);
                });

                ManyToOne(x => x.scenariosnapshot, map =>
                {
                    map.Column("scenariosnapshotid");
                    // Cascade.All carries save, update and delete from a session to its snapshot,
                    // so updating a session also persists a new or changed snapshot.
                    map.Cascade(Cascade.All);
                });

                // reference to scenario
                ManyToOne(x => x.scenario, map =>
                {
                    // The session's own scenarioid and scenariover columns give the scenario
                    // version that migrateSessionsUp copies into the snapshot.
                    map.Columns(
                        cmap => { cmap.Name("scenarioid"); cmap.Index("db_session_details_idx__scenarioid"); },
                        cmap => { cmap.Name("scenariover"); cmap.Index("db_session_details_idx__scenariover"); });
                });
            }
        }

        #endregion
    }
}
