/*
 * Autofac registrations that tie each NHDBType value to a FluentMigrator processor factory and to
 * a database profile. Profiles are resolved by key, and each one is given its matching processor
 * factory as it is activated, so every profile resolved from this container already carries a
 * factory for the migration service. The module also registers the migration service as one shared
 * instance, along with the profile utility adapter and the profile backup type.
 */
using System.Reflection;
using Autofac;
using FluentMigrator.Runner.Announcers;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;
using FluentMigrator.Runner.Processors.Postgres;
using FluentMigrator.Runner.Processors.MySql;
using FluentMigrator.Runner.Processors.SqlServer;
using FluentMigrator.Runner.Processors.SQLite;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Driver;
using NHibernate.Engine;
using Npgsql;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;
using Configuration = NHibernate.Cfg.Configuration;
using R3.Avalanche.Database.NH.Utils;
namespace R3.Avalanche.Server
{
	/// <summary>
	/// Adds basic library types to IoC and registers core service providers 
	/// that do not depend on any additional configuration information.
	/// </summary>
	public class DatabaseCoreModule : Autofac.Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Each factory is keyed under its NHDBType value and also registered as its own type,
			// which the profile activation handlers below resolve.
			builder.RegisterType<PostgresProcessorFactory>().AsSelf()
			.Keyed<IMigrationProcessorFactory>(NHDBType.Postgres911);

			builder.RegisterType<MySqlProcessorFactory>().AsSelf()
				   .Keyed<IMigrationProcessorFactory>(NHDBType.ExternalMySQL);

			builder.RegisterType<SQLiteProcessorFactory>().AsSelf()
				   .Keyed<IMigrationProcessorFactory>(NHDBType.ManagedSqlite);

			// MsSql2012 is served by the SQL Server 2008 processor factory.
			builder.RegisterType<SqlServer2008ProcessorFactory>().AsSelf()
				.Keyed<IMigrationProcessorFactory>(NHDBType.MsSql2012);
			
			builder.RegisterType<SQLiteDBProfile>().AsSelf().Keyed<IDBProfile>(NHDBType.ManagedSqlite).OnActivating(e =>
			{
				e.Instance.MigrationProcessorFactory = e.Context.Resolve<SQLiteProcessorFactory>();
			});

			// The in-memory SQLite profile shares the SQLite processor factory; no processor
			// factory is keyed to SqliteInMemory itself.
			builder.RegisterType<SqliteInMemoryDbProfile>().AsSelf().Keyed<IDBProfile>(NHDBType.SqliteInMemory).OnActivating(e =>
			{
				e.Instance.MigrationProcessorFactory = e.Context.Resolve<SQLiteProcessorFactory>();
			});

			builder.RegisterType<Postgres911DBProfile>().AsSelf().Keyed<IDBProfile>(NHDBType.Postgres911).OnActivating(e =>
			{
				e.Instance.MigrationProcessorFactory = e.Context.Resolve<PostgresProcessorFactory>();
			});

		    builder.RegisterType<MsSqlDbProfile>().AsSelf().Keyed<IDBProfile>(NHDBType.MsSql2012).OnActivating(e =>
		    {
                e.Instance.MigrationProcessorFactory = e.Context.Resolve<SqlServer2008ProcessorFactory>();
            });

			// SingleInstance makes every resolution of IDatabaseMigrationService return the same
			// object; the two registrations after it use Autofac's default of a new instance per
			// resolution.
			builder.RegisterType<FluentMigratorDbMigrationService>().As<IDatabaseMigrationService>().SingleInstance();
			builder.RegisterType<ProfileUtilsAdapter>().As<IProfileUtils>();
			builder.RegisterType<ProfileBackup>().AsSelf();
		}
	}
}
