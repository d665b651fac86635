/*
 * Backs up a profile's database and stored files into one zip archive, and restores a profile from
 * such an archive. The newer path writes a JSON description of the archive, a dump made by the
 * database engine itself (the SQLite online backup, or pg_dump for PostgreSQL) and a copy of the
 * profile's files into a temporary directory, then zips it. Restoring unzips the archive and reads
 * the description. Archives with no recorded format are handed to the older path, which copies
 * data between NHibernate session factories through a password-protected SQLite file. Otherwise
 * the engines must match, the target profile is deleted and recreated with a fresh identity, and
 * then the dump and the files are restored. Static helpers detect which products are installed and
 * build backup file names.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Autofac;
using Newtonsoft.Json;
using Npgsql;
using NHibernate;
using R3.Avalanche.Server;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using ProfileConstants = R3.Avalanche.Types.ProfileConstants;
using TimeUtils = R3.Avalanche.Types.TimeUtils;

namespace R3.Avalanche.Database.NH.Utils
{
    /// <summary>
    /// Describes an archive and is stored as JSON in its BackupInfo.dat. Equality and hashing use
    /// all four properties, so two descriptions match only when engine, name, id and format all
    /// agree.
    /// </summary>
    public class ProfileBackupFormatInfo
    {
        /// <summary>
        /// The engine is written by enum name, so the file contains for example "DB_SQLITE" rather
        /// than a number.
        /// </summary>
        [JsonConverter(typeof (Newtonsoft.Json.Converters.StringEnumConverter))]
        public DatabaseEngineType DatabaseEngine { get; set; }
        public string SourceProfileName { get; set; }
        public Guid SourceProfileId { get; set; }
        public string BackupFormat { get; set; }

        /// <summary>
        /// string.Equals treats two null names or formats as equal, so descriptions with missing
        /// fields can still compare equal.
        /// </summary>
        protected bool Equals(ProfileBackupFormatInfo other)
        {
            return DatabaseEngine == other.DatabaseEngine && string.Equals(SourceProfileName, other.SourceProfileName) && SourceProfileId.Equals(other.SourceProfileId) && string.Equals(BackupFormat, other.BackupFormat);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check means an instance of a subclass is never equal to a base
            // instance, even when their fields match.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ProfileBackupFormatInfo) obj);
        }

        /// <summary>
        /// Each field is folded in by multiplying the running value by 397 and XOR-ing in the next
        /// hash, and null strings count as 0. unchecked lets the multiplication wrap on overflow
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int) DatabaseEngine;
                hashCode = (hashCode*397) ^ (SourceProfileName != null ? SourceProfileName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ SourceProfileId.GetHashCode();
                hashCode = (hashCode*397) ^ (BackupFormat != null ? BackupFormat.GetHashCode() : 0);
                return hashCode;
            }
        }
        

        /// <summary>
        /// BackupFormat is left null, so a restore that gets this value back from
        /// getBackupFormatInfo takes the legacy RestoreProfile path.
        /// </summary>
        public static ProfileBackupFormatInfo OLD_BACKUP_FORMAT = new ProfileBackupFormatInfo() {DatabaseEngine = DatabaseEngineType.DB_SQLITE, SourceProfileId = Guid.Empty, SourceProfileName = "Unknown"};
    }

    public class ProfileBackup
    {
        /// <summary>
        /// Written into every new archive and compared exactly on restore; only this tag reaches
        /// the dump-based restore branch.
        /// </summary>
        private const string BACKUP_FORMAT_V5_0 = "20161107_v5.0";

        /// <summary>
        /// Also appended by GenerateBackupFilename, so generated names always carry this extension.
        /// </summary>
        public const string BACKUP_EXTENSION = ".avprofile";

        /// <summary>
        /// These names fix the layout at the archive root: the description file, a database file
        /// named by engine, and the Files directory. Backup and restore both build paths from them,
        /// so changing one breaks reading older archives.
        /// </summary>
        private const string BACKUP_CONFIG_FILENAME = "BackupInfo.dat";
        private const string BACKUP_DB_FILENAME_SQLITE = "AvalancheData.db";
        private const string BACKUP_DB_FILENAME_POSTGRES = "AvalancheData.sql";
        private const string BACKUP_FILES_DIRNAME = "Files";

        private readonly ILifetimeScope _lifetimeScope;
        private IProfileUtils _profileUtils;

        /// <summary>
        /// Cache for DetectedProducts; it stays null until that property is first read.
        /// </summary>
        private static Dictionary<BackupProduct, IProfileManager> detectedProducts;
        /// <summary>
        /// Order matters here: the source database is made compatible and given a session factory,
        /// then a unique temp directory receives the description, the database dump and a copy of
        /// the file storage, and only then is the directory zipped.
        /// </summary>
        public void BackupProfileToFile2(string backupTargetFile, ProfileDBConfig sourceProfile, IProfileManager profileManager, FileSystemRecordManager fileManager)
        {
            IDBProfile dbprofile = _profileUtils.CreateDBProfile(sourceProfile, null, null);
            dbprofile.EnsureDBCompatible();
            dbprofile.CreateNewSessionFactory();
            FileStorageRecord filesDirectory = ProfileConstants.GetFileStorageDirectory(sourceProfile);

            // make a temp directory
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            
            // Despite the variable name, the file name follows the source engine: AvalancheData.db
            // for SQLite and AvalancheData.sql for both PostgreSQL engines.
            string backupProfileSqliteDb = Path.Combine(tempDir, getBackupDbFileName(sourceProfile.DatabaseEngine));
            string targetFilesDir = Path.Combine(tempDir, BACKUP_FILES_DIRNAME);
            // The copied files go under Files in the temp directory, addressed by absolute path
            // rather than through a profile location.
            FileStorageRecord destFsRecord = new FileStorageRecord(FileStorageRecordLocation.PROFILE_UNDEFINED, targetFilesDir);
            FileUtils.EnsureDirectoryExists(tempDir);

            ProfileBackupFormatInfo backupFormatInfo = new ProfileBackupFormatInfo()
            {
                DatabaseEngine = sourceProfile.DatabaseEngine,
                SourceProfileName = sourceProfile.ProfileName,
                SourceProfileId = sourceProfile.UniqueId,
                BackupFormat = BACKUP_FORMAT_V5_0
            };

            // write a config file
            string backupConfigFilename = System.IO.Path.Combine(tempDir, BACKUP_CONFIG_FILENAME);
            // The result looks like
            // {"DatabaseEngine":"DB_SQLITE","SourceProfileName":...,"SourceProfileId":...,"BackupFormat":"20161107_v5.0"},
            // which getBackupFormatInfo later reads back.
            string infoText = JsonConvert.SerializeObject(backupFormatInfo);
            File.WriteAllText(backupConfigFilename, infoText);

            dumpDatabaseToFile(dbprofile, backupProfileSqliteDb);
            fileManager.CopyDirectory(filesDirectory, destFsRecord);

            try
            {
                var fz = new ICSharpCode.SharpZipLib.Zip.FastZip()
                {
                    // we always create empty directories, otherwise we get scenario where a structure or session was
                    // just created and has no files. We end up with directories being omitted from the archive, 
                    // because it doesnt capture blank directories by default
                    CreateEmptyDirectories = true
                };


                // Recursion is on and the filter is null, so everything under the temp directory
                // goes in, with entries relative to it; this keeps BackupInfo.dat at the archive
                // root where RestoreProfile2 expects it.
                fz.CreateZip(backupTargetFile, tempDir, true, null);
            }
            catch (Exception ex)
            {
                // The error is shown to the user and then rethrown, so callers still see the
                // backup fail.
                R3.Avalanche.Utils.Utilities.ShowError(ex.ToString());
                throw;
            }
            finally
            {
                // clean up the temp directory
                FileUtils.DirectoryDelete(tempDir, true, false);
            }
        }

        /// <summary>
        /// Used by both backup and restore, so the dump file name inside the archive always matches
        /// what restore looks for. MSSQL throws NotImplementedException, and any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string getBackupDbFileName(DatabaseEngineType databaseEngine)
        {
            switch (databaseEngine)
            {
                case DatabaseEngineType.DB_SQLITE:
                    return BACKUP_DB_FILENAME_SQLITE;

                case DatabaseEngineType.DB_POSTGRESQL_MANAGED:
                case DatabaseEngineType.DB_POSTGRESQL_UNMANAGED:
                    return BACKUP_DB_FILENAME_POSTGRES;

                case DatabaseEngineType.DB_MSSQL2012:
                    throw new NotImplementedException("We don't yet support backup of MSSQL databases using the new approach");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Chooses the dump method from the source profile's engine; the unsupported cases throw
        /// just as in getBackupDbFileName.
        /// </summary>
        private void dumpDatabaseToFile(IDBProfile sourceProfile, string backupDbFile)
        {
            switch (sourceProfile.ProfileConfig.DatabaseEngine)
            {
                case DatabaseEngineType.DB_SQLITE:
                    dumpSqliteDatabaseToFile(sourceProfile, backupDbFile);
                    break;

                case DatabaseEngineType.DB_POSTGRESQL_MANAGED:
                case DatabaseEngineType.DB_POSTGRESQL_UNMANAGED:
                    dumpPostgresDatabaseToFile(sourceProfile, backupDbFile);
                    break;

                case DatabaseEngineType.DB_MSSQL2012:
                    throw new NotImplementedException("We don't yet support backup of MSSQL databases using the new approach");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs pg_dump from the configured PostgresBinDirectory, or from the managed default when
        /// that setting is null. The connection details, including the password, reach it through
        /// the PG* environment variables instead of the command line, and -f writes a plain SQL
        /// script to the backup file.
        /// </summary>
        private void dumpPostgresDatabaseToFile(IDBProfile sourceProfile, string backupDbFile)
        {
            var conString = new NpgsqlConnectionStringBuilder(sourceProfile.DBConfig.ConnectionString);

            var postgresBinDir = ConfigUtils.GetConfig("PostgresBinDirectory") ??
                         ManagedPostgres911Constants.Postgres911BinDirectory;

            try
            {
                var process = new Process();
                // Configure the process using the StartInfo properties.
                var exe =
                    new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = Path.Combine(postgresBinDir, "pg_dump.exe"),
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = false,
                        RedirectStandardInput = false,
                        CreateNoWindow = true,
                        Arguments = $"-f \"{backupDbFile}\""
                    };


                var envVars = exe.EnvironmentVariables;
                envVars["PGHOST"] = conString.Host;
                envVars["PGPORT"] = conString.Port.ToString();
                envVars["PGDATABASE"] = conString.Database;
                envVars["PGUSER"] = conString.Username;
                envVars["PGPASSWORD"] = conString.Password;


                process.StartInfo = exe;
                process.Start();
                // The wait is limited to 600000 ms, ten minutes. If the process is still running
                // after that, reading ExitCode throws InvalidOperationException instead of
                // returning a code.
                process.WaitForExit(600000);

                if (process.ExitCode != 0)
                {
                    // Only stderr is redirected, so it is read only when pg_dump reports failure,
                    // for the exception message.
                    var errorMessage = process.StandardError.ReadToEnd();
                    throw new Exception("Error exporting database to file: " + errorMessage);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Copies the whole source database into a new SQLite file at backupDbFile with the SQLite
        /// online backup API; a pages value of -1 copies all pages in a single step.
        /// </summary>
        private void dumpSqliteDatabaseToFile(IDBProfile sourceProfile, string backupDbFile)
        {
            var backupDbConfig = NHDBConfiguration.CreateSQLiteConfiguration(backupDbFile);

            using (var sqliteSourceCon = new SQLiteConnection(sourceProfile.DBConfig.ConnectionString))
            {
                using (var sqliteDestCon = new SQLiteConnection(backupDbConfig.ConnectionString))
                {
                    try
                    {
                        sqliteSourceCon.Open();
                        sqliteDestCon.Open();
                        sqliteSourceCon.BackupDatabase(sqliteDestCon, "main", "main", -1, null, -1);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with the profile's unique id and then rethrown, so
                        // the backup stops.
                        Devel.LogError(ex,
                            "Error backing up from profile '" + sourceProfile.ProfileConfig.UniqueId +
                            "' to archive database");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Throws at once if the archive file is missing. Otherwise it extracts the archive into a
        /// fresh temp directory and uses BackupInfo.dat to pick a legacy or a dump-based restore.
        /// It returns the profile as created by the profile manager, which replaces the one passed
        /// in.
        /// </summary>
        public ProfileDBConfig RestoreProfile2(string profileBackupFile, IProfileManager profileManager, ProfileDBConfig targetProfile,
            FileSystemRecordManager fileManager)
        {
            if (!File.Exists(profileBackupFile))
            {
                throw new ArgumentException("Backup file " + profileBackupFile + " does not exist");
            }

            // make a temp directory for decompressing the file to
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string extractedFilesDir = Path.Combine(tempDir, BACKUP_FILES_DIRNAME);
            string backupConfigFilename = System.IO.Path.Combine(tempDir, BACKUP_CONFIG_FILENAME);

            // decompress the backup file
            ZipUtils.DecompressDirectory(profileBackupFile, tempDir);

            // load the backup config and determine where everything is
            var backupConfig = getBackupFormatInfo(backupConfigFilename);

            // This branch covers a missing BackupInfo.dat (null), one that could not be read
            // (OLD_BACKUP_FORMAT, with a null format), and JSON that lacks BackupFormat. The
            // legacy method extracts the archive again into its own temp directory.
            if (backupConfig?.BackupFormat == null)
            {
                // if we suspect this is a really old format (unspecified), then attempt the legacy method
                // of restoring the backup
                return RestoreProfile(profileBackupFile, profileManager, targetProfile, fileManager);
            }

            // ensure database type matches. Not sure if this is strictly required, but prudent
            if (targetProfile.DatabaseEngine != backupConfig.DatabaseEngine)
            {
                // For example, restoring a DB_SQLITE archive into a PostgreSQL profile is refused,
                // because the dump formats cannot be exchanged.
                throw new ArgumentException($"The backup archive you have selected is for a {backupConfig.DatabaseEngine} database. If you want to restore it to a {targetProfile.DatabaseEngine} profile, you will first have to restore it to a new {backupConfig.DatabaseEngine} profile, then use the DUPLICATE button to clone it.");
            }

            // After the engine check, the backup's engine equals the target's, so this names the
            // same file that the backup wrote.
            string backupProfileSqliteDb = Path.Combine(tempDir, getBackupDbFileName(backupConfig.DatabaseEngine));
            FileStorageRecord backupFilesDir = new FileStorageRecord(FileStorageRecordLocation.PROFILE_UNDEFINED, extractedFilesDir);


            // now, ensure that the target profile to restore to exists (and is deleted first, if it does)
            _profileUtils.EnsureProfileDeleted(profileManager, targetProfile);

            // change the profile ID in anticipation of doing a restore to a new profile 
            targetProfile.UniqueId = Guid.NewGuid();
            // The restored profile gets a new unique id and alias instead of reusing the deleted
            // profile's identity.
            targetProfile.Alias = Guid.NewGuid().ToString();
            // The profile returned by CreateProfile replaces the local one, so all later steps,
            // and the return value, use the profile as the manager stored it.
            targetProfile = profileManager.CreateProfile(targetProfile);

            // initialise it, so that we have a database to copy to
            IDBProfile dbprofile = _profileUtils.CreateDBProfile(targetProfile,  null, null);
            // An empty database must exist before the dump can be restored into it.
            dbprofile.Internal_EnsureDBExists(fileManager);

            // for the new storage implementation
            FileStorageRecord targetProfileFilesDir = ProfileConstants.GetFileStorageDirectory(targetProfile);
            // The database is marked initialised before any data is restored.
            dbprofile.Internal_MarkDatabaseInitialised(fileManager);

            // now, restore from the backup file to the new profile
            if (backupConfig.BackupFormat == BACKUP_FORMAT_V5_0)
            {
                restoreDatabaseFromFile(backupProfileSqliteDb, dbprofile);
                fileManager.CopyDirectory(backupFilesDir, targetProfileFilesDir);
            }
            else
            {
                // Reached for any format tag other than BACKUP_FORMAT_V5_0, such as one written by
                // a newer backup tool.
                throw new ArgumentException($"This backup was created using a backup format that is not supported by this version of the administration tool. Please contact Obnotix for an updated version that supports restoring of '{backupConfig.BackupFormat ?? "unspecified format"}' backups");
            }
            return targetProfile;
        }

        /// <summary>
        /// Chooses the restore method from the target profile's engine, which matches the backup's
        /// engine after the check in RestoreProfile2.
        /// </summary>
        private void restoreDatabaseFromFile(string backupDbFile, IDBProfile targetProfile)
        {
            switch (targetProfile.ProfileConfig.DatabaseEngine)
            {
                case DatabaseEngineType.DB_SQLITE:
                    restoreDatabaseDumpFileSqlite(backupDbFile, targetProfile);
                    break;

                case DatabaseEngineType.DB_POSTGRESQL_MANAGED:
                case DatabaseEngineType.DB_POSTGRESQL_UNMANAGED:
                    restoreDatabaseDumpFilePostgres(backupDbFile, targetProfile);
                    break;

                case DatabaseEngineType.DB_MSSQL2012:
                    throw new NotImplementedException("We don't yet support restore of MSSQL databases using the new approach");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Streams the SQL dump into psql through standard input. ON_ERROR_STOP=1 makes psql stop
        /// at the first failing statement and exit with a non-zero code, which the check below
        /// turns into an exception.
        /// </summary>
        private void restoreDatabaseDumpFilePostgres(string backupDbFile, IDBProfile targetProfile)
        {
            var conString = new NpgsqlConnectionStringBuilder(targetProfile.DBConfig.ConnectionString);

            var postgresBinDir = ConfigUtils.GetConfig("PostgresBinDirectory") ??
                                 ManagedPostgres911Constants.Postgres911BinDirectory;

            try
            {
                var process = new Process();
                // Configure the process using the StartInfo properties.
                var exe =
                    new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = Path.Combine(postgresBinDir, "psql.exe"),
                        Arguments = "-v ON_ERROR_STOP=1",
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                    };

                var envVars = exe.EnvironmentVariables;
                envVars["PGHOST"] = conString.Host;
                envVars["PGPORT"] = conString.Port.ToString();
                envVars["PGDATABASE"] = conString.Database;
                envVars["PGUSER"] = conString.Username;
                envVars["PGPASSWORD"] = conString.Password;


                process.StartInfo = exe;
                process.Start();

                using (var file = new FileStream(backupDbFile, FileMode.Open))
                {
                    file.CopyTo(process.StandardInput.BaseStream);
                }

                // Closing stdin signals end of input; without it psql would keep waiting for more
                // commands until the timeout.
                process.StandardInput.Close();
                // The wait is limited to 1800000 ms, thirty minutes, which is three times the
                // pg_dump limit.
                process.WaitForExit(1800000);

                if (process.ExitCode != 0)
                {
                    var errorMessage = process.StandardError.ReadToEnd();
                    throw new Exception("Error exporting database to file: " + errorMessage);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites the target profile's SQLite database with the backup file's main database,
        /// using the online backup API with all pages copied in one step.
        /// </summary>
        private void restoreDatabaseDumpFileSqlite(string backupDbFile, IDBProfile targetProfile)
        {
            var destConnString = targetProfile.DBConfig.ConnectionString;
            var backupDbConfig = NHDBConfiguration.CreateSQLiteConfiguration(backupDbFile);

            SQLiteConnection sqliteCon = new SQLiteConnection(backupDbConfig.ConnectionString);
            SQLiteConnection destCon = new SQLiteConnection(destConnString);
            try
            {
                sqliteCon.Open();
                destCon.Open();
                sqliteCon.BackupDatabase(destCon, "main", "main", -1, null, -1);

                sqliteCon.Close();
                destCon.Close();
            }
            catch (Exception ex)
            {
                Devel.LogError(ex, "Error restoring to profile '" + targetProfile.ProfileConfig.UniqueId + "' from archive database");
                throw;
            }
        }

        /// <summary>
        /// Three outcomes: a missing file returns null, and a read failure (IOException) returns
        /// OLD_BACKUP_FORMAT; both lead RestoreProfile2 to the legacy restore. Any other error,
        /// such as malformed JSON, is logged and wrapped, which stops the restore.
        /// </summary>
        private ProfileBackupFormatInfo getBackupFormatInfo(string backupConfigFile)
        {
            if (!File.Exists(backupConfigFile))
            {
                return null;
            }

            try
            {
                var jsonText = File.ReadAllText(backupConfigFile);
                return JsonConvert.DeserializeObject<ProfileBackupFormatInfo>(jsonText);
            }
            catch (IOException ex)
            {
                Devel.LogWarning(ex, "Could not read database backup archive configuration file");
                return ProfileBackupFormatInfo.OLD_BACKUP_FORMAT;
            }
            catch (Exception ex)
            {
                Devel.LogError(ex, "Error reading database backup archive configuration file");
                throw new Exception("Error in configuration for profile backup archive. You backup needs to be manually restored. Please contact Obnotix for assistance."  , ex);
            }
        }

        public ProfileBackup(ILifetimeScope lifetimeScope, IProfileUtils profileUtils)
        {
            _lifetimeScope = lifetimeScope;
            _profileUtils = profileUtils;
        }



        /// <summary>
        /// Built on first access and reused afterwards, so products installed later in the same
        /// process are not picked up.
        /// </summary>
        public static Dictionary<BackupProduct, IProfileManager> DetectedProducts => detectedProducts ?? (detectedProducts = generateDetectedProducts());

        /// <summary>
        /// Each known product name that passes IsProductInstalled becomes a BackupProduct key
        /// mapped to that product's default local profile manager; a product that fails the check
        /// is left out.
        /// </summary>
        private static Dictionary<BackupProduct, IProfileManager> generateDetectedProducts()
        {
            var result = new Dictionary<BackupProduct, IProfileManager>();

            foreach (var knownProduct in AvalancheConstants.KnownProducts)
            {
                if (IsProductInstalled(knownProduct))
                {
                    var product = new BackupProduct(knownProduct, false);

                    result[product] = ProfileUtils.GetDefaultLocalProfileManager(knownProduct);
                }
            }

            return result;
        }

        /// <summary>
        /// A product counts as installed when Windows reports it installed or its default local
        /// profile database file exists, so a leftover database file alone is enough.
        /// </summary>
        public static bool IsProductInstalled(string applicationName)
        {
            var isInstalled = WindowsUtils.IsApplictionInstalled(applicationName);
            var dbfile = ProfileConstants.GetDefaultLocalProfileDBFile(applicationName);
            return isInstalled || dbfile.Exists;
        }

        /// <param name="sourceProfile">The actual source profile being backed up (NOT the directory being backed up</param>
        public void BackupProfileToFile(string backupTargetFile, ProfileDBConfig sourceProfile, IProfileManager profileManager, FileSystemRecordManager fileManager)
        {
            // Legacy backup: whatever the source engine, the data is copied entity by entity
            // through NHibernate into a new password-protected SQLite file in a temp directory,
            // the files are copied alongside it, and the result is zipped. No BackupInfo.dat is
            // written, so RestoreProfile2 sends such archives to RestoreProfile.
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            IDBProfile sourceDbProfile = _profileUtils.CreateDBProfile(sourceProfile, null, null);
            sourceDbProfile.EnsureDBCompatible();
           var sourceSessionFactory =  sourceDbProfile.CreateNewSessionFactory();
            FileStorageRecord sourceFileLocation = ProfileConstants.GetFileStorageDirectory(sourceProfile);
            
            string backupTargetDbFile = Path.Combine(tempDir, BACKUP_DB_FILENAME_SQLITE);
            string backupTargetFilesDir = Path.Combine(tempDir, BACKUP_FILES_DIRNAME);
            // RestoreProfile opens the file with the same password, so the two must stay in step.
            var backupSessionFactory = DBUtils.CreateSessionFactory(NHDBConfiguration.CreateSQLiteConfiguration(backupTargetDbFile, "<BACKUP_DB_PASSWORD>"));
            FileStorageRecord destFsRecord = new FileStorageRecord(FileStorageRecordLocation.PROFILE_UNDEFINED, backupTargetFilesDir);

            try
            {
                // Copies both the database contents and the stored files from the source profile
                // into the backup database and the Files directory.
                _profileUtils.CopyProfile(fileManager, sourceSessionFactory, sourceFileLocation, backupSessionFactory, destFsRecord);

                var fz = new ICSharpCode.SharpZipLib.Zip.FastZip()
                {
                    // we always create empty directories, otherwise we get scenario where a structure or session was
                    // just created and has no files. We end up with directories being omitted from the archive, 
                    // because it doesnt capture blank directories by default
                    CreateEmptyDirectories = true
                };


                fz.CreateZip(backupTargetFile, tempDir, true, null);
            }
            catch (Exception ex)
            {
                R3.Avalanche.Utils.Utilities.ShowError(ex.ToString());
                throw;
            }
            finally
            {
                // Runs whether the copy or zip succeeded or failed, so the temp directory does not
                // remain after this try block.
                FileUtils.DirectoryDelete(tempDir, true, false);
            }
        }

        /// <param name="targetProfile">The actual target profile being restored. We may make changes required to ensure that it can be defined
        /// in the Profile Manager being used. For example, if the profile at that uniqueId does not exist, we may create it</param>
        public ProfileDBConfig RestoreProfile(string profileBackupFile, IProfileManager profileManager,
            ProfileDBConfig targetProfile,
            FileSystemRecordManager fileManager)
        {
            // Expects the legacy layout: AvalancheData.db, opened with the backup password, and a
            // Files directory at the archive root.
            string tempDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string sourceDbFile = Path.Combine(tempDir, BACKUP_DB_FILENAME_SQLITE);
            string sourceFilesDir = Path.Combine(tempDir, BACKUP_FILES_DIRNAME);

            ZipUtils.DecompressDirectory(profileBackupFile, tempDir);

            NHibernate.ISessionFactory sourceSessionFactory = DBUtils.CreateSessionFactory(NHDBConfiguration.CreateSQLiteConfiguration(sourceDbFile, "<BACKUP_DB_PASSWORD>"));

            // verify that we indeed have a database
            using (ISession session = sourceSessionFactory.OpenSession())
            {
                // ReSharper disable once JoinDeclarationAndInitializer
                var versions = session.QueryOver<db_storageversion>().List();
            }

            // The extracted Files directory is addressed by absolute path, in the same way the
            // legacy backup wrote it.
            FileStorageRecord sourceFileLocation = new FileStorageRecord(FileStorageRecordLocation.PROFILE_UNDEFINED, sourceFilesDir);

            // ensure that the profile exists and is empty
            _profileUtils.EnsureProfileDeleted(profileManager, targetProfile);
            // As in RestoreProfile2, the profile is deleted first and recreated under a new unique
            // id and alias, so the copy below goes into an empty database.
            targetProfile.UniqueId = Guid.NewGuid();
            targetProfile.Alias = Guid.NewGuid().ToString();
            targetProfile = profileManager.CreateProfile(targetProfile);

            IDBProfile instanceProfile = _profileUtils.CreateDBProfile(targetProfile, null, null);
            instanceProfile.Internal_EnsureDBExists(fileManager);
            var instanceSessionFactory = instanceProfile.CreateNewSessionFactory();
            FileStorageRecord destFileLocation = ProfileConstants.GetFileStorageDirectory(targetProfile);
            instanceProfile.Internal_MarkDatabaseInitialised(fileManager);

            // Copies the data from the backup SQLite database and the files from the extracted
            // directory into the newly created profile.
            _profileUtils.CopyProfile(fileManager, sourceSessionFactory, sourceFileLocation, instanceSessionFactory, destFileLocation);

            return targetProfile;
        }

        /// <summary>
        /// Spaces are removed and hyphens become underscores in the profile name, and null names
        /// become empty. For example, application App with profile My Site-A gives
        /// App_MySite_A_&lt;timestamp&gt;.avprofile, and with both names null the result starts
        /// with two underscores.
        /// </summary>
        public static string GenerateBackupFilename(ProfileDBConfig selected_profile)
        {
            string product = (selected_profile.ApplicationName ?? "");
            string profileName = (selected_profile.ProfileName ?? "");
            profileName = profileName.Replace(" ", "").Replace("-", "_");

            string timestamp = TimeUtils.ToFileSystemFriendly(DateTime.Now);

            return $"{product}_{profileName}_{timestamp}{BACKUP_EXTENSION}";
        }
    }

}
