/*
 * Migration 201502010002 adds a non-null integer column named source to the scenario table when it
 * is missing, with existing rows set to 0.
 */
using FluentMigrator;
using FluentMigrator.Builders;
using FluentMigrator.Expressions;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201501010002)]
    public class Migration_ScenarioStoreIntroduced : DatabaseMigration
    {
        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");

            if (!Schema.Table("scenario").Column("source").Exists())
            {
                // The existence guard leaves an already-migrated table unchanged.
                // SetExistingRowsTo(0) supplies the value NotNullable needs for rows that are
                // already in the table.
                Alter.Table("scenario")
                    .AddColumn("source")
                    .AsInt32()
                    .NotNullable()
                    .SetExistingRowsTo(0);
            }
        }

        public override void Down()
        {
        }
    }
}
