/*
 * Checks that AvalancheDbCopier.CopyAvalancheDb copies profile data from a SQLite database into a
 * PostgreSQL one. Each test instance creates a uniquely named PostgreSQL database in its
 * constructor, and Dispose drops it and deletes the SQLite file. sessionFactory builds both
 * schemas from the same NHibernate mappings. UserStore writes a user to SQLite and then reads it
 * back from the copy.
 */
using System;
using System.IO;
using System.Linq;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Dialect;
using NHibernate.Mapping.ByCode;
using NHibernate.Tool.hbm2ddl;
using Npgsql;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;
using Xunit;

namespace R3Avalanche.Tests.Database
{
    /// <summary>
    /// A profile database copied from SQLite (through the System.Data.SQLite stand-in) into PostgreSQL at
    /// 127.0.0.1:5432 (postgres/postgres) by AvalancheDbCopier, with users written and read by UserStore.
    /// </summary>
    public class DatabaseCopyTests : IDisposable
    {
        /// <summary>
        /// Pooling is off, so no pooled connection stays open on the test database; PostgreSQL
        /// refuses to drop a database that still has connections.
        /// </summary>
        private const string PostgresServer = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Pooling=false";
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test gets its own file and
        /// database; the "N" format drops the hyphens, which keeps the database name a plain
        /// identifier.
        /// </summary>
        private readonly string _sqliteFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        private readonly string _postgresDatabase = "avtest_" + Guid.NewGuid().ToString("N");

        public DatabaseCopyTests()
        {
            // Runs through the postgres maintenance database, because the new database does not
            // exist yet.
            executeOnServer("CREATE DATABASE " + _postgresDatabase);
        }

        public void Dispose()
        {
            File.Delete(_sqliteFile);
            executeOnServer("DROP DATABASE IF EXISTS " + _postgresDatabase);
        }

        /// <summary>
        /// Opens a fresh connection to the postgres database for each statement and closes it when
        /// the statement is done.
        /// </summary>
        private static void executeOnServer(string sql)
        {
            using (var connection = new NpgsqlConnection(PostgresServer + ";Database=postgres"))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The program's db_* mappings on an empty database, its tables created from them.</summary>
        private static ISessionFactory sessionFactory<TDialect>(string connectionString) where TDialect : Dialect
        {
            var mapper = new ModelMapper();
            // Keeps only the classes in db_userMap's namespace whose names start with db_ and end
            // with Map, so both databases get the same tables.
            mapper.AddMappings(new MigrationTypes(typeof(db_userMap).Assembly).MigrationTypeCandidates.Where(t => t.Namespace == typeof(db_userMap).Namespace && t.Name.StartsWith("db_") && t.Name.EndsWith("Map")));
            var configuration = new Configuration();
            configuration.DataBaseIntegration(c =>
            {
                c.Dialect<TDialect>();
                c.ConnectionString = connectionString;
                // AutoQuote quotes table and column names that are reserved words in the target
                // dialect.
                c.KeywordsAutoImport = Hbm2DDLKeyWords.AutoQuote;
            });
            configuration.AddMapping(mapper.CompileMappingForAllExplicitlyAddedEntities());
            // Create(false, true) runs the DDL against the database without printing it, so the
            // tables exist before any session uses them.
            new SchemaExport(configuration).Create(false, true);
            return configuration.BuildSessionFactory();
        }

        [Fact]
        public void UsersWrittenToSQLiteAreReadFromThePostgreSQLCopy()
        {
            var sqlite = sessionFactory<SQLiteDialect>("Data Source=" + _sqliteFile + ";Version=3");
            var postgres = sessionFactory<PostgreSQL82Dialect>(PostgresServer + ";Database=" + _postgresDatabase);
            new UserStore(sqlite).AddNewUser(new UserDetails { UserId = "ada", Username = "ada", FirstName = "Ada", LastName = "Lovelace", EmailAddress = "ada@example.com" });
            // Reading the user back from SQLite first shows the write landed, so a failure further
            // down points at the copy.
            Assert.Equal("Lovelace", new UserStore(sqlite).GetUserDetails("ada").LastName);

            // The source factory comes first and the target second; both schemas were created by
            // sessionFactory.
            AvalancheDbCopier.CopyAvalancheDb(sqlite, postgres);

            var copied = new UserStore(postgres).GetUserDetails("ada");
            Assert.Equal("ada@example.com", copied.EmailAddress);
            Assert.Equal("Ada Lovelace", copied.FirstName + " " + copied.LastName);
        }
    }
}
