/*
 * Builds the initial relational schema for storage version 19 as a single FluentMigrator
 * migration, unless a legacy storage version says otherwise. Up compares
 * AppMigrationSettings.LegacyStorageVersion with VersionTo. A positive version below 19 is logged
 * and rejected with a DatabaseVersionException, and a version of 19 or more leaves the schema
 * untouched. Any other value creates the tables, then the foreign keys once both of their tables
 * exist, then the indexes, and finally inserts one default admin row into users. Down does
 * nothing, so rolling this migration back leaves the schema as it is.
 */
using FluentMigrator;

using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations {
/// <summary>
/// FluentMigrator orders and records applied migrations by this number, so changing it makes the
/// runner treat this as a new migration and run it again on a database that recorded the old
/// number.
/// </summary>
[Migration(201401010000)]
public class Migration_InitialiseDatabase : DatabaseMigration {

    /// <summary>
    /// The storage version Up builds from: the creation path runs only when the legacy version is
    /// zero or below, that is, with no legacy storage.
    /// </summary>
    public int VersionFrom {
        get {
            return 0;
        }
    }

    /// <summary>
    /// Up uses this value twice: as the bound below which a positive legacy version is rejected,
    /// and as the version at or above which creation is skipped.
    /// </summary>
    public int VersionTo {
        get {
            return 19;
        }
    }

    public override void Up() {

        // throw an exception if we're upgrading from a database version less than VersionTo
        if (AppMigrationSettings.LegacyStorageVersion > 0 &&
            AppMigrationSettings.LegacyStorageVersion < VersionTo) {
            // Example: a LegacyStorageVersion of 14 is positive and below 19, so it is logged here
            // and the exception below ends Up before any Create expression is issued.
            Devel.LogInfo(
                "Database version is {0} and requires upgrade through Avalanche version 4.0 before upgrading to the latest version of Avalanche",
                AppMigrationSettings.LegacyStorageVersion);

            // The exception propagates out of Up, so nothing below this point is queued and the
            // database is left for the separate legacy upgrade path.
            throw new DatabaseVersionException("Database upgrade required. Please perform database upgrade before using this DBProfileBase.DefaultSessionFactory");
        }

        // Example: a legacy version of 19 or 25 returns here with no expressions, so the runner
        // records the migration without changing the schema; only zero or below reaches the
        // creation code.
        if (AppMigrationSettings.LegacyStorageVersion >= VersionTo) {
            return;
        }

        // code here to migrate up from version VersionFrom to VersionTo

        Devel.LogInfo("Creating initial database for storage version 19");
        // Reports progress through the runner's announcer, in addition to the application log line
        // above.
        AppMigrationSettings.Announcer.Say("Creating initial database");

        // Competency Options
        Create.Table("companyconfig")
            .WithColumn("competencyoptions").AsString(450).NotNullable().PrimaryKey()
            .WithColumn("markinglabelpresets").AsString(450).NotNullable();

        // Calling PrimaryKey on both id and vernumber makes them one composite key, so one
        // scenario id can hold many versions; other tables refer to a scenario by both columns
        // together.
        Create.Table("scenario")
            .WithColumn("id").AsInt32().NotNullable().PrimaryKey()
            .WithColumn("vernumber").AsInt32().NotNullable().PrimaryKey()
            .WithColumn("active").AsBoolean().Nullable()
            .WithColumn("category").AsString(1000000000).Nullable()
            .WithColumn("created").AsDouble().Nullable()
            .WithColumn("creator").AsString(1000000000).Nullable()
            .WithColumn("description").AsString(1000000000).Nullable()
            .WithColumn("exerciseaim").AsString(1000000000).Nullable()
            .WithColumn("exerciseobjectives").AsString(1000000000).Nullable()
            .WithColumn("exercisescope").AsString(1000000000).Nullable()
            .WithColumn("features").AsString(1000000000).Nullable()
            .WithColumn("groupmode").AsBoolean().Nullable()
            .WithColumn("hiddendesc").AsString(1000000000).Nullable()
            .WithColumn("imagedata").AsBinary().Nullable()
            .WithColumn("locked").AsBoolean().Nullable()
            .WithColumn("name").AsString(1000000000).Nullable()
            .WithColumn("playersettings").AsString(1000000000).Nullable()
            .WithColumn("scenariotype").AsInt16().Nullable()
            .WithColumn("sharingenabled").AsBoolean().Nullable()
            .WithColumn("starttime").AsDouble().Nullable()
            .WithColumn("startupscript").AsString(1000000000).Nullable()
            .WithColumn("verdate").AsDouble().Nullable()
            .WithColumn("versynopsis").AsString(1000000000).Nullable()
            .WithColumn("contentsyncinfo").AsString(1000000000).Nullable()
            .WithColumn("assessguide").AsString(1000000000).Nullable()
            .WithColumn("structure").AsString(1000000000).Nullable();

        // competency table

        Create.Table("competency")
            .WithColumn("sessionid").AsInt32().NotNullable().PrimaryKey()
            .WithColumn("login").AsString(450).NotNullable()
            .WithColumn("scenarioid").AsInt32().Nullable()
            .WithColumn("scenariover").AsInt32().Nullable()
            .WithColumn("date").AsDouble().Nullable() // the time at which a competency was inserted
            .WithColumn("competency").AsString(1000000000).Nullable() // competency level
            .WithColumn("role").AsString(1000000000).Nullable() // role description for that level's competency
            .WithColumn("notes").AsString(1000000000).Nullable(); // notes associated with a competency assessment

            // Declared after both competency and scenario exist, since the constraint needs both
            // tables; the arrays are paired by position, so scenarioid maps to id and scenariover
            // to vernumber, and reordering one array would mismatch them. Both referencing columns
            // are nullable, so a competency row need not name a scenario.
            Create.ForeignKey()
                .FromTable("competency")
                .ForeignColumns( new[] { "scenarioid", "scenariover" } )
                .ToTable("scenario")
                .PrimaryColumns( new[] { "id", "vernumber" } );

        // content metadata

        Create.Table("content")
            .WithColumn("id").AsString(255).NotNullable().PrimaryKey()
            .WithColumn("category").AsString(1000000000).Nullable()
            .WithColumn("description").AsString(1000000000).Nullable()
            .WithColumn("duration").AsDouble().Nullable()
            .WithColumn("md5hash").AsString(450).Nullable()
            .WithColumn("timestamp").AsDouble().Nullable()
            .WithColumn("type").AsInt32().Nullable();

        // userGroup
        Create.Table("usergroup")
            .WithColumn("groupid").AsString(450).NotNullable().PrimaryKey()
            .WithColumn("groupname").AsString(450).Nullable().Unique();

        // groupid and login together form the key, so a login can be in many groups but only once
        // in each group.
        Create.Table("groupassignment")
            .WithColumn("groupid").AsString(450).NotNullable().PrimaryKey()
            .WithColumn("login").AsString(450).NotNullable().PrimaryKey();

        // Each assignment's groupid must match an existing usergroup row, so a group must be
        // inserted before its assignments, and a group that still has assignments cannot be
        // deleted until they are removed.
        Create.ForeignKey()
            .FromTable("groupassignment")
            .ForeignColumn("groupid")
            .ToTable("usergroup")
            .PrimaryColumn("groupid");

        // session state
        Create.Table("session")
            .WithColumn("id").AsInt32().NotNullable().PrimaryKey()
            .WithColumn("scenarioid").AsInt32().Nullable()
            .WithColumn("scenariover").AsInt32().Nullable()
            .WithColumn("assessed").AsBoolean().Nullable()
            .WithColumn("caption").AsString(1000000000).Nullable()
            .WithColumn("created").AsDouble().Nullable()
            .WithColumn("creator").AsString(450).Nullable()
            .WithColumn("description").AsString(1000000000).Nullable()
            .WithColumn("duration").AsDouble().Nullable()
            .WithColumn("groupsession").AsBoolean().Nullable()
            .WithColumn("modified").AsDouble().Nullable()
            .WithColumn("peopleinvolved").AsString(1000000000).Nullable()
            .WithColumn("roleassignments").AsString(1000000000).Nullable()
            .WithColumn("state").AsInt32().Nullable()
            .WithColumn("scenariotype").AsInt32().Nullable()
            .WithColumn("trashed").AsBoolean().Nullable()
            .WithColumn("assessinglockdata").AsString(1000000000).Nullable()
            .WithColumn("debriefinglockdata").AsString(1000000000).Nullable()
            .WithColumn("assessment").AsString(1000000000).Nullable()
            .WithColumn("data").AsString(1000000000).Nullable();

        // Same composite reference as on competency: a session points at one specific scenario
        // version through scenarioid and scenariover, and either may be null.
        Create.ForeignKey()
            .FromTable("session")
            .ForeignColumns( new[] { "scenarioid", "scenariover" } )
            .ToTable("scenario")
            .PrimaryColumns( new[] { "id", "vernumber" } );

        // history items

        Create.Table("historyitem")
            .WithColumn("guid").AsString(255).NotNullable().PrimaryKey()
            .WithColumn("session_id").AsInt32().Nullable()
            .WithColumn("data").AsString(1000000000).Nullable()
            .WithColumn("itemtype").AsInt32().Nullable();

        // Links each history item to its session by session_id; this is created after the session
        // table because the constraint needs it, and since session_id is nullable an item may
        // belong to no session.
        Create.ForeignKey()
            .FromTable("historyitem")
            .ForeignColumn("session_id")
            .ToTable("session")
            .PrimaryColumn("id");

        // Scenario permissions
        Create.Table("scenariopermission")
            .WithColumn("scenarioid").AsInt32().NotNullable().PrimaryKey("PK_scenariopermission")
            .WithColumn("groupid").AsString(450).NotNullable() // key not unique alone
            .WithColumn("login").AsString(450).NotNullable()   // key not unique alone
            .WithColumn("playpermission").AsInt32().Nullable()
            .WithColumn("editpermission").AsInt32().Nullable()
            .WithColumn("reviewpermission").AsInt32().Nullable();

        //
        // STORAGE VERSION 14
        //

        // storage version
        Create.Table("storageversion")
            .WithColumn("storageversionnumber").AsInt32().NotNullable().PrimaryKey()
            .WithColumn("versiondate").AsDouble().Nullable();

        //
        // STORAGE VERSION 17
        //

        // New Submission table

        Create.Table("submission")
            .WithColumn("id").AsString(255).NotNullable().PrimaryKey()
            .WithColumn("category").AsString(1000000000).Nullable()
            .WithColumn("description").AsString(1000000000).Nullable()
            .WithColumn("duration").AsDouble().Nullable()
            .WithColumn("md5hash").AsString(450).Nullable()
            .WithColumn("timestamp").AsDouble().Nullable()
            .WithColumn("type").AsInt32().Nullable();

            //
        // STORAGE VERSION 19
        //

        // user accounts
        Create.Table("users")
            .WithColumn("login").AsString(255).NotNullable().PrimaryKey()
            .WithColumn("defaultrole").AsString(1000000000).Nullable()
            .WithColumn("deletable").AsBoolean().Nullable()
            .WithColumn("emailaddress").AsString(1000000000).Nullable()
            .WithColumn("firstname").AsString(1000000000).Nullable()
            .WithColumn("lastname").AsString(1000000000).Nullable()
            .WithColumn("notes").AsString(1000000000).Nullable()
            .WithColumn("password").AsString(1000000000).Nullable()
            .WithColumn("permissions").AsInt32().Nullable()
            .WithColumn("phonenumber").AsString(1000000000).Nullable();

        // indices

        Create.Index( "db_scenario_idx__active" ).OnTable("scenario").OnColumn("active");

        // Indexes are created only after every table they name exists; each one covers a single
        // column, so a query filtering on several of these columns at once has no single index for
        // that combination.
        Create.Index( "db_scenario_idx__groupmode" ).OnTable("scenario").OnColumn("groupmode");

        Create.Index( "db_scenario_idx__locked" ).OnTable("scenario").OnColumn("locked");

        // md5hash is not declared unique, so this index and the submission one speed lookup by
        // hash without stopping two rows from sharing a hash.
        Create.Index( "db_content_idx__md5hash" ).OnTable("content").OnColumn("md5hash");

        Create.Index( "db_submission_idx__md5hash" ).OnTable("submission").OnColumn("md5hash");

        Create.Index( "db_usergroup_idx__groupname" ).OnTable("usergroup").OnColumn("groupname");

        // Competency rows are indexed on scenarioid and scenariover separately rather than on the
        // pair used by the foreign key.
        Create.Index( "db_competency_idx__scenarioid" ).OnTable("competency").OnColumn("scenarioid");
        Create.Index( "db_competency_idx__scenariover" ).OnTable("competency").OnColumn("scenariover");

        // Session lookups by scenario, creator, state and scenariotype each get their own index,
        // in the same single-column style.
        Create.Index( "db_session_details_idx__scenarioid" ).OnTable("session").OnColumn("scenarioid");
        Create.Index( "db_session_details_idx__scenariover" ).OnTable("session").OnColumn("scenariover");
        Create.Index( "db_session_details_idx__creator" ).OnTable("session").OnColumn("creator");
        Create.Index( "db_session_details_idx__state" ).OnTable("session").OnColumn("state");
        Create.Index( "db_session_details_idx__scenariotype" ).OnTable("session").OnColumn("scenariotype");

        // Each permission column is indexed separately, so filtering on one kind of permission
        // does not depend on the others.
        Create.Index( "db_scenariopermission_idx__playpermission" ).OnTable("scenariopermission").OnColumn("playpermission");
        Create.Index( "db_scenariopermission_idx__editpermission" ).OnTable("scenariopermission").OnColumn("editpermission");
        Create.Index( "db_scenariopermission_idx__reviewpermission" ).OnTable("scenariopermission").OnColumn("reviewpermission");

        // Supports finding every history item of a session; after this, Up inserts the single
        // default admin user into users, which exists by then.
        Create.Index( "db_historyitem_idx__session_id" ).OnTable("historyitem").OnColumn("session_id");

        //
        // STORAGE VERSION 19
        //

        Insert.IntoTable("users").Row( new {
            login=       "admin",
            defaultrole= "Avalanche",
            firstname=   "Administrator",
            permissions= 1023,
            deletable= false
        });
    }

    /// <summary>
    /// The empty body means a rollback past this migration drops no tables, constraints, indexes or
    /// the admin row.
    /// </summary>
    public override void Down() {
        // not supported
    }

}

}
