/*
 * Rebuilds the competency table so that its primary key is the pair sessionid and login, and keeps
 * its rows. Up removes any old primary key and builds a replacement table with the new key and a
 * foreign key to scenario. It then copies the rows across, drops the old table and renames the
 * replacement. TransactionBehavior.None makes FluentMigrator run these steps without wrapping them
 * in a transaction.
 */
using System;
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
	///<summary>
	/// Migration to fix the competency table composite key in NH db.
	///</summary>
    [Migration(201702080000, TransactionBehavior.None)] // Feb 8, 2017
	public class Migration_FixCompetencyCompositeKey : DatabaseMigration
    {
        public override void Up()
        {
            migrateToReplacementScenarioPermissionsTable();
        }

        /// <summary>
        /// Migrate the schema by re-defining the competency table
        /// with the correct composite key.
        /// </summary>
        private void migrateToReplacementScenarioPermissionsTable()
        {
            // try to remove the old key
            try
            {
                // The existence check queries the live schema, so the drop is queued only when the
                // key is present. The new table's key reuses the name PK_competency.
                if (Schema.Table("competency").Constraint("PK_competency").Exists())
                {
                    Delete.PrimaryKey("PK_competency").FromTable("competency");
                    Devel.LogInfo("Old primary key with name PK_competency was deleted during database update 201702080000.");    
                }
                else
                {
                    Devel.LogInfo("Old primary key with name PK_competency not found during database update 201702080000. This is normal for some installations.");    
                }
            }
            catch (Exception ex)
            {
                // Any exception from the check or from queuing the drop is only logged, so the
                // rebuild below still goes ahead.
                Devel.LogWarning(ex, "Old primary key with name PK_competency not found during database update 201702080000. This is normal for some installations.");
            }

            Create.Table("competency_new")
                .WithColumn("sessionid").AsInt32().NotNullable().PrimaryKey("PK_competency")
                .WithColumn("login").AsString(450).NotNullable().PrimaryKey("PK_competency")
                .WithColumn("scenarioid").AsInt32().Nullable()
                .WithColumn("scenariover").AsInt32().Nullable()
                .WithColumn("date").AsDouble().Nullable()
                .WithColumn("competency").AsString(1000000000).Nullable()
                .WithColumn("role").AsString(1000000000).Nullable()
                .WithColumn("notes").AsString(1000000000).Nullable();

            Create.ForeignKey()
                .FromTable("competency_new")
                    .ForeignColumns("scenarioid", "scenariover")
                .ToTable("scenario")
                    .PrimaryColumns("id", "vernumber");

            // SELECT * copies columns by position, so the replacement must keep the old table's
            // column order. Old rows that repeat a sessionid and login pair, or leave either null,
            // make the copy fail. So does a non-null scenario pair with no matching scenario row.
            Execute.Sql("INSERT INTO competency_new SELECT * FROM competency");
            Delete.Table("competency");
            Execute.Sql("ALTER TABLE competency_new RENAME TO competency");
        }

        public override void Down()
        {
        }
    }
}
