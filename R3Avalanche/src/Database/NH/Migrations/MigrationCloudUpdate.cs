/*
 * Declares two migrations whose Up and Down steps are empty: one versioned 201501010000 on the
 * shared base class, and one built directly on FluentMigrator's Migration.
 */
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201501010000)]
    public class MigrationCloudUpdate : DatabaseMigration
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }

    /// <summary>
    /// This class has no Migration attribute, so it carries no version number for FluentMigrator's
    /// attribute-based discovery.
    /// </summary>
    public class DisappearingMigration : Migration
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
