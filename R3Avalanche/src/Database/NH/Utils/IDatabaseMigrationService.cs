/*
 * Contract for upgrading a database schema from migration settings, reporting each outcome through
 * a callback and optionally asking the user first.
 */
using System;
using R3.Avalanche.Database.NH.Migrations;

namespace R3.Avalanche.Database.NH.Utils
{
    public interface IDatabaseMigrationService
    {
	    void Migrate(
		    MigrationSettings migrationSettings,
		    Action<string> migrationsAppliedAction,
		    Action migrationsCancelledAction,
		    Action<string> migrationsFailedAction,
			bool requireUpgradeConfirmation);
    }
}
