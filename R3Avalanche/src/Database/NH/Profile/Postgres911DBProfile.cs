using System.Linq;
using Npgsql;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Server;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// A profile whose database is one database of a PostgreSQL cluster: the managed cluster
    /// (managedDbClusterLocation, else the local one on port 9111), or the server that the profile's own
    /// connection string names.
    /// </summary>
    public class Postgres911DBProfile : DBProfileBase
    {
        public const int MANAGED_PORT = 9111;

        public Postgres911DBProfile(IDatabaseMigrationService migrationService) : base(migrationService) { }

        public static string GenerateDatabaseName(ProfileDBConfig profileConfig)
        {
            // The name depends only on ApplicationName and UniqueId. For example, "My App" becomes
            // "av_my_app_" followed by the 32 hex digits of the id.
            return sanitise("av_" + profileConfig.ApplicationName + "_" + profileConfig.UniqueId.ToString("N"));
        }

        /// <summary>The name databases had before profiles were keyed by their unique id.</summary>
        public static string OLD_GenerateDatabaseName(ProfileDBConfig profileConfig)
        {
            return sanitise("avdb_" + profileConfig.Alias);
        }

        /// <summary>
        /// Lower-cases and turns every non letter or digit into '_'. For example, "avdb_My
        /// Profile-1" becomes "avdb_my_profile_1".
        /// </summary>
        private static string sanitise(string name)
        {
            return new string(name.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
        }

        /// <summary>
        /// A new builder is made on each read, so edits to it reach DBConfig only when written
        /// back, as in the rename.
        /// </summary>
        private NpgsqlConnectionStringBuilder connection
        {
            get { return new NpgsqlConnectionStringBuilder(DBConfig.ConnectionString); }
        }

        protected override void Configure(IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory)
        {
            // PersistSecurityInfo: DatabaseMigration reads the password back from the migration's open connection,
            // which Npgsql 3+ keeps only when asked to.
            if (!string.IsNullOrEmpty(ProfileConfig.DatabaseConnectionString))
            {
                // An explicit connection string is used as given, including its database name. The
                // managed cluster is then ignored.
                DBConfig = new NHDBConfiguration(NHDBType.Postgres, new NpgsqlConnectionStringBuilder(ProfileConfig.DatabaseConnectionString) { PersistSecurityInfo = true }.ToString());
                return;
            }
            // Callers that pass no cluster get the one the connection string "ManagedPostgres" names, else the managed server.
            managedDbClusterLocation = managedDbClusterLocation ?? ConfigUtils.GetDbConfig("ManagedPostgres");
            var cluster = managedDbClusterLocation != null
                ? new NpgsqlConnectionStringBuilder(managedDbClusterLocation.ConnectionString)
                : new NpgsqlConnectionStringBuilder { Host = "localhost", Port = MANAGED_PORT, Username = DatabaseConstants.DATABASE_USERNAME, Password = DatabaseConstants.DATABASE_PASSWORD };
            // Any database named in the cluster string is replaced by the generated per-profile
            // name.
            cluster.Database = GenerateDatabaseName(ProfileConfig);
            cluster.PersistSecurityInfo = true;
            DBConfig = new NHDBConfiguration(NHDBType.Postgres, cluster.ToString());
        }

        public override bool DoesDatabaseExist(FileSystemRecordManager fileManager)
        {
            // Queries the maintenance database "postgres", because the target may not exist yet.
            var builder = new NpgsqlConnectionStringBuilder(DBConfig.ConnectionString) { Database = "postgres" };
            using (var dbConnection = new NpgsqlConnection(builder.ToString()))
            using (var command = new NpgsqlCommand("select count(*) from pg_database where datname = @name", dbConnection))
            {
                command.Parameters.AddWithValue("name", connection.Database);
                dbConnection.Open();
                // count(*) returns bigint, which arrives as long.
                return (long)command.ExecuteScalar() > 0;
            }
        }

        public override bool Internal_EnsureDBExists(FileSystemRecordManager fileManager)
        {
            if (DoesDatabaseExist(fileManager)) return false;
            ManagedPostgres911Utils.CreateDatabase(DBConfig.ConnectionString, connection.Database, connection.Username);
            return true;
        }

        public override void Internal_RenameDatabaseUsingProfileName(string newProfileName, FileSystemRecordManager fileManager)
        {
            var renamed = ProfileConfig.Clone();
            renamed.ProfileName = newProfileName;
            string newName = GenerateDatabaseName(renamed);
            var builder = connection;
            // Nothing to rename when the generated name already matches the current database.
            if (newName == builder.Database) return;
            // PostgreSQL will not rename a database that has open connections, so pooled ones are
            // closed first.
            NpgsqlConnection.ClearAllPools();
            ManagedPostgres911Constants.RenameDatabase(builder.Host, builder.Port, builder.Username, builder.Password, builder.Database, newName);
            // DBConfig changes only after the rename call returns. If it throws, the profile still
            // points at the old name.
            builder.Database = newName;
            DBConfig = new NHDBConfiguration(NHDBType.Postgres, builder.ToString());
        }

        public override void EnsureDBDeleted(FileSystemRecordManager fileManager)
        {
            // Pooled connections would block the drop. IF EXISTS makes deleting a missing database
            // a no-op.
            NpgsqlConnection.ClearAllPools();
            ManagedPostgres911Utils.ExecuteOnServer(DBConfig.ConnectionString, "DROP DATABASE IF EXISTS " + ManagedPostgres911Utils.QuoteIdentifier(connection.Database));
        }
    }
}
