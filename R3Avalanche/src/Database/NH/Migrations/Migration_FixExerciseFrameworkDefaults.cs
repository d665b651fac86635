using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// Migration to provide a default framework id to existing exercises and exercise snapshots
    /// </summary>
    [Migration(201703200000)]
    public class Migration_FixExerciseFrameworkDefaults : DatabaseMigration
    {
        /// <summary>
        /// Sets frameworkid only for scenario types 0 and 1, and overwrites any value already
        /// stored for those rows.
        /// </summary>
        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");

            // set the legacy framework on existing scenarios and scenario snapshots
            Execute.Sql(@"UPDATE scenario SET frameworkid = 'FX_Legacy' WHERE ((scenariotype = 0) OR (scenariotype = 1))");
            Execute.Sql(@"UPDATE scenariosnapshot SET frameworkid = 'FX_Legacy' WHERE ((scenariotype = 0) OR (scenariotype = 1))");
        }

        /// <summary>
        /// Left empty because the previous frameworkid values are not kept.
        /// </summary>
        public override void Down()
        {
            // empty on purpose
        }
    }
}
