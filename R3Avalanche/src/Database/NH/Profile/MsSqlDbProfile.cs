using System.Data.SqlClient;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// A profile whose database is on the Microsoft SQL Server that the profile's connection string names.
    /// </summary>
    public class MsSqlDbProfile : DBProfileBase
    {
        public MsSqlDbProfile(IDatabaseMigrationService migrationService) : base(migrationService) { }

        protected override void Configure(IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory)
        {
            DBConfig = new NHDBConfiguration(NHDBType.MSSQL, ProfileConfig.DatabaseConnectionString);
        }

        /// <summary>
        /// The target database is the Initial Catalog of the profile's connection string.
        /// </summary>
        private string database { get { return new SqlConnectionStringBuilder(DBConfig.ConnectionString).InitialCatalog; } }

        private object executeOnMaster(string sql)
        {
            // Connects to master because the target database may not exist yet, and it cannot be
            // dropped while it is the connection's database.
            var builder = new SqlConnectionStringBuilder(DBConfig.ConnectionString) { InitialCatalog = "master" };
            using (var connection = new SqlConnection(builder.ToString()))
            using (var command = new SqlCommand(sql, connection))
            {
                // Every statement run here refers to the target by @name. The name is never
                // spliced in as text.
                command.Parameters.AddWithValue("@name", database);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public override bool DoesDatabaseExist(FileSystemRecordManager fileManager)
        {
            // db_id yields NULL for an unknown database, and ExecuteScalar returns that as
            // DBNull.Value.
            return executeOnMaster("select db_id(@name)") != System.DBNull.Value;
        }

        public override bool Internal_EnsureDBExists(FileSystemRecordManager fileManager)
        {
            if (DoesDatabaseExist(fileManager)) return false;
            // CREATE DATABASE takes no parameter for its name. The dynamic SQL builds the
            // statement with quotename so the name is bracketed as an identifier.
            executeOnMaster("exec('create database ' + quotename(@name))");
            return true;
        }

        /// <summary>The database is the one the connection string names, so a rename leaves it.</summary>
        public override void Internal_RenameDatabaseUsingProfileName(string newProfileName, FileSystemRecordManager fileManager)
        {
        }

        public override void EnsureDBDeleted(FileSystemRecordManager fileManager)
        {
            // Pooled connections to the database would keep it in use and make the drop fail, so
            // they are cleared first.
            SqlConnection.ClearAllPools();
            // The db_id check makes deleting a missing database a no-op.
            executeOnMaster("if db_id(@name) is not null exec('drop database ' + quotename(@name))");
        }
    }
}
