/*
 * Brings a database schema up to the newest migration in the settings' assembly, using a
 * FluentMigrator runner built in its own service container. It refuses legacy storage versions
 * that come before the upgrade path, a missing processor factory, and databases that hold
 * migrations this client does not know. When migrations are pending, it can ask the user to
 * confirm, then applies them all and reports success through a callback. It then builds an
 * NHibernate configuration for the scenario and log mappings and passes it to
 * NHibernateUtils.GenerateFluentMigrations. If the user declines, it calls the cancel callback and
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FluentMigrator.Infrastructure;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using NHibernate;
using NHibernate.Cfg;
using R3.Avalanche.Types;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Database.NH.Migrations;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Upgrade;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FluentMigrator.Runner.Announcers;

namespace R3.Avalanche.Database.NH.Utils
{
    public class FluentMigratorDbMigrationService : IDatabaseMigrationService
    {

		public void Migrate(
			MigrationSettings migrationSettings,
			Action<string> migrationsAppliedAction,
			Action migrationsCancelledAction,
			Action<string> migrationsFailedAction,
			bool requireUpgradeConfirmation)
		{
            if (migrationSettings == null) { throw new ArgumentNullException("migrationSettings"); }

		    // Versions of 0 or less pass the next check, as do versions at or above
		    // INITIAL_DB_UPGRADE_VERSION; with that constant at N, only 1 through N-1 are refused.
		    var storageVersion = migrationSettings.LegacyStorageVersionService.GetCurrentStorageVersion();

            // Prevent opening databases stored in a legacy format that needs a separate migration.
		    if (storageVersion > 0 && storageVersion < DatabaseUpgradeManager.INITIAL_DB_UPGRADE_VERSION)
		    {
		        throw new DatabaseUpgradeFailedeException("Your database version requires migration to the new database format. Obnotix provides a separate utility that can carry out this migration for you. Please contact support@obnotix.com for more information.");
		    }

		    IAnnouncer announcer = migrationSettings.Announcer;
			Assembly assembly = migrationSettings.Assembly;

			if (migrationSettings.MigrationProcessorFactory == null)
			{
				throw new DatabaseVersionException(DatabaseVersionException.DatabaseVersionExceptionType.UnknownDatabaseProcessorFactory);
			}
            // The container registers four things: the settings themselves, so migrations can
            // resolve them as DatabaseMigration does; the migration assembly as the source of
            // migration types; the announcer as the logging sink; and a runner that the profile's
            // processor factory configures with its connection string. The using block disposes
            // these services at the end.
            using (var services = new ServiceCollection().AddSingleton(migrationSettings).AddSingleton<IMigrationSourceItem>(new MigrationTypes(assembly))
                                    .AddLogging(logging => logging.AddProvider(new AnnouncerLoggerProvider(announcer))).AddFluentMigratorCore()
                                    .ConfigureRunner(runnerBuilder => migrationSettings.MigrationProcessorFactory.Create(runnerBuilder, migrationSettings.DatabaseProfile.DBConfig.ConnectionString, migrationSettings.MigrationOptions))
                                    .BuildServiceProvider(false))
            {
                var runner = (MigrationRunner)services.GetRequiredService<IMigrationRunner>();

                // Available migrations are keyed by version number; applied versions come from the
                // database's version table.
                var availableMigrations = runner.MigrationLoader.LoadMigrations();
				var appliedMigrations = runner.VersionLoader.VersionInfo.AppliedMigrations();
		        // Checked before pending migrations, so a database changed by a newer client is
		        // refused even when this client also has migrations that have not been applied.
		        if (databaseVersionIsTooNew(availableMigrations, appliedMigrations))
		        {
		            throw new DatabaseVersionException(DatabaseVersionException.DatabaseVersionExceptionType.ClientIsTooOld);
		        }


		        // If there are no pending migrations there is nothing to upgrade.
				var pendingMigrations = availableMigrations.Where(pair => !runner.VersionLoader.VersionInfo.HasAppliedMigration(pair.Key));
				// The Where is lazy, so Any stops at the first pending version it finds.
				if (!pendingMigrations.Any())
				{
					return;
				}
                string messageBoxMessage = string.Format(
                    "Your database was created with an older version of Avalanche.\n\r" +
                    "\n\r" +
                    "It is STRONGLY recommended that you backup your database before upgrading it to a later version. Once you proceed with the upgrade, this action cannot be reversed!\n\r" +
                    "\n\r" + 
                    "Are you sure you wish to upgrade?");


                // Short-circuit: with confirmation off, no dialog shows and the upgrade runs; with
                // it on, only Yes goes ahead, and Button2 (No) is the default button.
                if ((!requireUpgradeConfirmation || MessageBox.Show(messageBoxMessage, 
                    "Database Upgrade Required", 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2, 
                    MessageBoxOptions.ServiceNotification) == DialogResult.Yes))
                {
					// Applies every pending migration in version order.
					runner.MigrateUp();

					migrationsAppliedAction("Your database has successfully been upgraded to the latest version.");

                    
                    // After the schema upgrade, builds an NHibernate configuration for the
                    // assemblies that hold db_scenarioMap and NHLogObject and passes it to
                    // GenerateFluentMigrations.
                    var databaseType = migrationSettings.DatabaseProfile.DBConfig.DbType;
                    var connectionString = migrationSettings.DatabaseProfile.DBConfig.ConnectionString;
                    int minStorageVersion;

                    Configuration configuration = NHibernateUtils.CreateConfiguration(false, new[] {typeof(db_scenarioMap).Assembly,
                                                                                                     typeof(NHLogObject).Assembly},
                                                                                                new Type[0],
                                                                                                databaseType,
                                                                                                out minStorageVersion,
                                                                                                null);

                    // Sets dialect, connection string and keyword quoting on top of the
                    // configuration that CreateConfiguration returned.
                    configuration.DataBaseIntegration(c =>
                    {
                        c.SetDatabaseDialect(databaseType);
                        c.ConnectionString = connectionString;
                        c.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
                    });
                    NHibernateUtils.GenerateFluentMigrations(configuration);
                         
                }
                else
                {
                    migrationsCancelledAction();
                        
                    // Thrown after the callback, so the caller gets the notification first and
                    // then an UpgradeCancelled exception.
                    throw new DatabaseVersionException(DatabaseVersionException.DatabaseVersionExceptionType.UpgradeCancelled, "Your database has not been modified. Please run Avalanche again once you have backed up your data and are ready to upgrade your database.");
                }
			}
		}

        /// <summary>
        /// True when any applied version is missing from the available ones, e.g. applied {1,2,5}
        /// with available {1,2,3} is too new because of 5; an empty applied list is never too new.
        /// </summary>
        private static bool databaseVersionIsTooNew(
                        SortedList<long, IMigrationInfo> availableMigrations, 
                        IEnumerable<long> appliedMigrations)
        {
            // exists applied migrations that cannot be found in the default migration info.
            return appliedMigrations.Where(item1 => availableMigrations.All(item2 => (item1 != item2.Key))).Any();
        }
    }
}
