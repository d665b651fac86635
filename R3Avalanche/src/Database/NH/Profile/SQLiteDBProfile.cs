using System.IO;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// A profile whose database is a SQLite file in the profile's directory.
    /// </summary>
    public class SQLiteDBProfile : DBProfileBase
    {
        public const string DATABASE_FILENAME = "AvalancheData.db";

        public SQLiteDBProfile(IDatabaseMigrationService migrationService) : base(migrationService) { }

        protected override void Configure(IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory)
        {
            DatabaseFile = new FileInfo(Path.Combine(profileDirectory.DirPath, DATABASE_FILENAME));
            DBConfig = NHDBConfiguration.CreateSQLiteConfiguration(DatabaseFile.FullName);
        }

        public override bool DoesDatabaseExist(FileSystemRecordManager fileManager)
        {
            DatabaseFile.Refresh();
            return DatabaseFile.Exists;
        }

        public override bool Internal_EnsureDBExists(FileSystemRecordManager fileManager)
        {
            if (DoesDatabaseExist(fileManager)) return false;
            Directory.CreateDirectory(DatabaseFile.DirectoryName);
            File.WriteAllBytes(DatabaseFile.FullName, new byte[0]);
            return true;
        }

        /// <summary>The file is named for the engine, not the profile, so a rename leaves it.</summary>
        public override void Internal_RenameDatabaseUsingProfileName(string newProfileName, FileSystemRecordManager fileManager)
        {
        }

        public override void EnsureDBDeleted(FileSystemRecordManager fileManager)
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            if (DoesDatabaseExist(fileManager)) DatabaseFile.Delete();
        }
    }

    /// <summary>
    /// A SQLite profile for a run that keeps nothing: its file lives in the temporary folder.
    /// </summary>
    public class SqliteInMemoryDbProfile : SQLiteDBProfile
    {
        public SqliteInMemoryDbProfile(IDatabaseMigrationService migrationService) : base(migrationService) { }

        protected override void Configure(IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory)
        {
            DatabaseFile = new FileInfo(Path.Combine(Path.GetTempPath(), ProfileConfig.UniqueId + ".db"));
            DBConfig = NHDBConfiguration.CreateSQLiteConfiguration(DatabaseFile.FullName);
        }
    }
}
