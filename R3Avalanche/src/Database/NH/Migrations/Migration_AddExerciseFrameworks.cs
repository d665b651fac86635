/*
 * Migration 201608010000 adds nullable columns, each only when it is missing:
 * historyitem.usersubmissionid with an index, and scenario.frameworkid and scenario.customdata. It
 * then sets frameworkid to "Standard" on existing scenario rows.
 */
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201608010000)]
    public class Migration_AddExerciseFrameworks : DatabaseMigration
    {
        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");
            

            //history item 
            if (!Schema.Table("historyitem").Column("usersubmissionid").Exists())
            {
                Alter.Table("historyitem").AddColumn("usersubmissionid").AsGuid().Nullable();
                // The index is created in the same guarded branch as its column, so it is made
                // only on the run that adds the column.
                Create.Index("db_historyitem_idx__usersubmissionid").OnTable("historyitem").OnColumn("usersubmissionid");
            }

            // scenario framework
            if (!Schema.Table("scenario").Column("frameworkid").Exists())
            {
                Alter.Table("scenario").AddColumn("frameworkid").AsString().Nullable();
            }

            // scenario customdata
            if (!Schema.Table("scenario").Column("customdata").Exists())
            {
                Alter.Table("scenario").AddColumn("customdata").AsString().Nullable();
            }

            // Unlike the guarded steps above, this runs every time the migration is applied. It
            // writes "Standard" into frameworkid on the existing rows.
            Alter.Table("scenario").AlterColumn("frameworkid").AsString().SetExistingRowsTo("Standard");
        }

        public override void Down()
        {
        }
    }
}
