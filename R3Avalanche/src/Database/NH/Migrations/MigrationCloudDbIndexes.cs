/*
 * Declares a FluentMigrator migration numbered 201501010001 whose Up and Down steps are both
 * empty.
 */
using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    [Migration(201501010001)]
    public class MigrationCloudDbIndexes : DatabaseMigration
    {

        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
