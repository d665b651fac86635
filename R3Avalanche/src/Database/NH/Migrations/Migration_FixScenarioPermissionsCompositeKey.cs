/*
 * Rebuilds the scenariopermission table so that its primary key spans scenarioid, groupid and
 * login, and keeps its rows. As in the competency fix, Up drops any old key, creates a replacement
 * table, copies the rows in, drops the original and renames the replacement. Unlike that fix, it
 * adds no foreign key.
 */
using System;
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
	///<summary>
	/// Migration to fix the scenariopermissions table composite key in NH db.
	///</summary>
    [Migration(201611020000, TransactionBehavior.None)] // Nov 2, 2016
	public class Migration_FixScenarioPermissionsCompositeKey : DatabaseMigration
    {
        public override void Up()
        {
            migrateToReplacementScenarioPermissionsTable();
        }

        /// <summary>
        /// Migrate the schema by re-defining the scenariopermission table
        /// with the correct composite key.
        /// </summary>
        private void migrateToReplacementScenarioPermissionsTable()
        {
            // try to remove the old key
            try
            {
                // The removal is queued only when the live schema reports PK_scenariopermission.
                // The replacement table's key reuses that name.
                if (Schema.Table("scenariopermission").Constraint("PK_scenariopermission").Exists())
                {
                    Delete.PrimaryKey("PK_scenariopermission").FromTable("scenariopermission");
                    Devel.LogInfo("Old primary key with name PK_scenariopermission was deleted during database update 201611020000.");    
                }
                else
                {
                    Devel.LogInfo("Old primary key with name PK_scenariopermission not found during database update 201611020000. This is normal for some installations.");    
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the check or the drop are logged as a warning and not rethrown,
                // so the table is still rebuilt.
                Devel.LogWarning(ex, "Old primary key with name PK_scenariopermission not found during database update 201611020000. This is normal for some installations.");
            }

            Create.Table("scenariopermission_new")
                .WithColumn("scenarioid").AsInt32().NotNullable().PrimaryKey("PK_scenariopermission")
                .WithColumn("groupid").AsString(450).NotNullable().PrimaryKey("PK_scenariopermission")
                .WithColumn("login").AsString(450).NotNullable().PrimaryKey("PK_scenariopermission")
                .WithColumn("playpermission").AsInt32().Nullable()
                .WithColumn("editpermission").AsInt32().Nullable()
                .WithColumn("reviewpermission").AsInt32().Nullable();

            // Columns are matched by position, so the new column order must equal the old one. Old
            // rows that repeat a scenarioid, groupid and login combination, or leave any of the
            // three null, stop the copy.
            Execute.Sql("INSERT INTO scenariopermission_new SELECT * FROM scenariopermission");
            Delete.Table("scenariopermission");
            Execute.Sql("ALTER TABLE scenariopermission_new RENAME TO scenariopermission");
        }

        public override void Down()
        {
        }
    }
}
