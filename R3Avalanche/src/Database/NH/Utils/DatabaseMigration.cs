/*
 * Base class for FluentMigrator migrations that also read and rewrite stored entities through
 * NHibernate. Before the base class collects up or down expressions, it captures the processor's
 * database type name and the MigrationSettings service from the migration context; DatabaseType
 * and AppMigrationSettings read those captured values later. Each migrate-with-action helper opens
 * a session on the migration's connection, loads every entity of one type, runs a callback on
 * each, and commits in a single NHibernate transaction. The first helper uses the shared session
 * factory from the settings; the second builds a fresh factory from mappings given earlier through
 * SetMappings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using NHibernate;
using FluentMigrator;
using NHibernate.Cfg;
using NHibernate.Engine.Query;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Database.NH.Migrations;

namespace R3.Avalanche.Database.NH.Utils
{
    public abstract class DatabaseMigration : Migration
    {
        private string _databaseType;
        private IEnumerable<Type> _mappings;
        private object ApplicationContext;

        public override void GetUpExpressions(FluentMigrator.Infrastructure.IMigrationContext context)
        {
            // Must come before the base call, because the base runs Up() or Down(), where derived
            // code may use DatabaseType or the session helpers.
            revealDatabaseType(context);
            base.GetUpExpressions(context);
        }

        public override void GetDownExpressions(FluentMigrator.Infrastructure.IMigrationContext context)
        {
            revealDatabaseType(context);
            base.GetDownExpressions(context);
        }

        private void revealDatabaseType(FluentMigrator.Infrastructure.IMigrationContext context)
        {
			_databaseType = context.QuerySchema.DatabaseType;  
			// Resolved from the runner's service provider; AppMigrationSettings turns anything
			// that is not a MigrationSettings into null through its as-cast.
			ApplicationContext = context.ServiceProvider.GetService(typeof(MigrationSettings));
		}

        /// <summary>
        /// The second migrate helper is the only reader of these mappings, so call this before it.
        /// </summary>
        public void SetMappings(IEnumerable<Type>mappings)
        {
            _mappings = mappings;
        }

        public ISession GetNHibernateSession(IDbConnection databaseConnection)
        {
            return AppMigrationSettings.SessionFactory.OpenSession((DbConnection)databaseConnection);
        }

        /// <summary>
        /// Builds a whole NHibernate configuration and session factory on every call, from the
        /// given mappings and the dialect derived from DatabaseType; the session reuses the
        /// caller's connection.
        /// </summary>
        public ISession GetNHibernateSession<T>(IDbConnection databaseConnection, IEnumerable<Type> mappings)
        {
            var mapper = new NHibernate.Mapping.ByCode.ConventionModelMapper();
            mapper.AddMappings(mappings);
            var hbmMapping = mapper.CompileMappingForAllExplicitlyAddedEntities();
            var cfg = new NHibernate.Cfg.Configuration();
            // DatabaseType is null when revealDatabaseType has not run or the processor name is
            // not recognised, and then no dialect can be chosen.
            if (DatabaseType == null)
            {
                throw new ArgumentNullException("databaseConnection");
            }
            cfg.DataBaseIntegration(c =>
            {
                c.SetDatabaseDialect(DatabaseType.Value);
                c.ConnectionString = databaseConnection.ConnectionString;
                // AutoQuote makes NHibernate quote identifiers that are reserved words in the
                // chosen dialect.
                c.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
            });
            cfg.AddMapping(hbmMapping);
            ISessionFactory sessionFactory =  cfg.BuildSessionFactory();
            return sessionFactory.OpenSession((DbConnection)databaseConnection);
        }

        public MigrationSettings AppMigrationSettings
        {
            get { return ApplicationContext as MigrationSettings; }
        }

        public NHDBType? DatabaseType
        {
            get
            {
                if (_databaseType == null)
                { 
                    return null;   
                }
                // The match ignores case, e.g. "SQLite" lowercases to "sqlite" and gives
                // ManagedSqlite; any other name gives null.
                switch (_databaseType.ToLower())
                {
                    case "sqlite": return NHDBType.ManagedSqlite;
                    case "mysql": return NHDBType.ExternalMySQL;
                    case "postgres": return NHDBType.Postgres911;
                    default: return null;
                }
            }
        }

		/// <summary>
		/// Migrates all stored objects of the given type by applying the action to each item
		/// and committing the changes.
		/// </summary>
		/// <param name="updateAction">Action to be executed on each item in the set</param>
        public void MigrateNhibernateEntitiesOfTypeWithAction<T>(IDbConnection databaseConnection, IDbTransaction dbTransaction, Action<ISession, T> updateAction) where T : class
		{
			using (var session = GetNHibernateSession(databaseConnection))
			{
				// Every entity is loaded before the transaction begins, so the callback works on
				// objects already in the session; its changes are flushed when Commit runs.
				var itemList = session.CreateCriteria<T>().List<T>();

				using (var itemTransaction = session.BeginTransaction())
				{
					foreach (var item in itemList)
					{
						updateAction.Invoke(session,item);
					}
					// itemTransaction is disposable, so scoping it here ensures that
					// the transaction is rolled back if commit fails.
					try
					{
						itemTransaction.Commit();
					}
					catch (Exception ex)
					{
						// The announcer comes from AppMigrationSettings, so this path relies on
						// revealDatabaseType having found MigrationSettings; the rethrow passes
						// the failure on to the runner.
						AppMigrationSettings.Announcer
							.Write("Migrating item failed", false);
						throw;
					}
				}
			}
		}

        public void MigrateNhibernateEntitiesOfTypeWithAction2<T>(IDbConnection databaseConnection, IDbTransaction dbTransaction, Action<ISession, T> updateAction) where T : class
        {
            // Differs from the method above only in where its session comes from: a factory built
            // from the SetMappings mappings and the current DatabaseType, not the shared factory
            // in the settings.
            using (var session = GetNHibernateSession<T>(databaseConnection, _mappings))
            {
                var itemList = session.CreateCriteria<T>().List<T>();

                using (var itemTransaction = session.BeginTransaction())
                {
                    foreach (var item in itemList)
                    {
                        updateAction.Invoke(session, item);
                    }
                    // itemTransaction is disposable, so scoping it here ensures that
                    // the transaction is rolled back if commit fails.
                    try
                    {
                        itemTransaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        AppMigrationSettings.Announcer
                            .Write("Migrating item failed", false);
                        throw;
                    }
                }
            }
        }

    }
}
