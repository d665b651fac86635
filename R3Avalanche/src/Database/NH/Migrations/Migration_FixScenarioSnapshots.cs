using FluentMigrator;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
    /// <summary>
    /// This migration deletes all Scenario Snapshots that do not have any Sessions and assigns a universal ID to all existing Scenario Snapshots
    /// </summary>
    [Migration(201712180000)]
    public class Migration_FixScenarioSnapshots : DatabaseMigration
    {
        /// <summary>
        /// Deletes snapshots no session references, then refreshes the scenario unique id on every
        /// remaining snapshot.
        /// </summary>
        public override void Up()
        {
            AppMigrationSettings.Announcer.Say("Applying database update");

            // remove snapshots without sessions, then copy the scenario unique id onto the remaining snapshots
            Execute.Sql(
            @"DELETE FROM scenariosnapshot 
            WHERE NOT EXISTS
            (
                SELECT id FROM session 
                WHERE session.scenariosnapshotid = scenariosnapshot.id
            );
            ");
            // A snapshot with no matching scenario id and version gets NULL, because the subquery
            // then returns no row.
            Execute.Sql(
            @"UPDATE scenariosnapshot 
            SET scenariouniqueid =
            (
                SELECT scenariouniqueid FROM scenario
                WHERE scenario.id = scenariosnapshot.scenarioid AND scenario.vernumber = scenariosnapshot.scenariover
            );
            ");
        }

        /// <summary>
        /// Left empty because the deleted snapshots cannot be restored.
        /// </summary>
        public override void Down()
        {
            // empty on purpose
        }
    }
}
