/*
 * Resolves where profile data lives. This covers the local profile database file under the
 * application's data directory, and per-profile storage roots that are local folders, a temporary
 * folder, or Amazon S3 key prefixes. The non-prefixed methods key directories by the profile's
 * UniqueId. The OLD_ methods build a layout keyed by profile name and, for S3, by company id.
 * Every local root comes from Utilities.GetProductApplicationData, with a production flag derived
 * from the backup-utility constant. Resolving a local directory creates it if it does not exist.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Server;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public static class ProfileConstants
    {
        private const string OLD_CONFIGURATION_FILENAME = "Configuration.db";
        private const string CONFIGURATION_FILENAME = "Profiles.db";


        public const string DEFAULT_COMPANY_ID = "Default";
        public const string DEFAULT_PROFILE_NAME = "Default";
        public const FileStorageRecordLocation DEFAULT_CLOUD_PROFILE_STORAGE_TYPE = FileStorageRecordLocation.AmazonS3;


        public static FileInfo GetDefaultLocalProfileDBFile(string applicationName)
        {
            string root_dir = getRootProfileDirectoryForApplicationName(applicationName);
            // Only builds the path <root>\Profiles.db; the file itself is not created or checked.
            return new FileInfo(Path.Combine(root_dir, CONFIGURATION_FILENAME));
        }

        /// <summary>
        /// Old style file location
        /// </summary>
        public static FileInfo OLD_GetDefaultLocalProfileDBFile(string applicationName)
        {
            string root_dir = getRootProfileDirectoryForApplicationName(applicationName);
            return new FileInfo(Path.Combine(root_dir, OLD_CONFIGURATION_FILENAME));
        }

        public static NHDBConfiguration ProfileDBFromConfigFile
        {
            get
            {

                // Reads the database configuration named "Profile" through ConfigUtils on each
                // access.
                return ConfigUtils.GetDbConfig("Profile");
            }
        }

        public static string GetAvalancheAppExeFilename(string applicationName, string version)
        {
            // Strips hyphens and spaces from the application name: "My-App X" becomes "MyAppX",
            // giving "MyAppX_<version>_Update.exe".
            string app_name = applicationName.Replace("-", "").Replace(" ", "");
            return string.Format("{0}_{1}_Update.exe", app_name, version);
        }

        public static FileStorageRecord GetPluginZipFile(ProfileDBConfig profileConfig)
        {
            // The result is Plugins/PluginDirectory.zip under the profile directory, so for local
            // profiles this call can create directories.
            return GetProfileDirectory(profileConfig).GetSubRecord("Plugins").GetSubRecord("PluginDirectory.zip");
        }

        public static FileStorageRecord GetFileStorageDirectory(ProfileDBConfig profileConfig)
        {
            return GetProfileDirectory(profileConfig).GetSubRecord("Files");
        }

        public static FileStorageRecord GetProfileDirectory(ProfileDBConfig profileConfig)
        {
            // Local storage creates the root and <root>\Data Files\<UniqueId> if they are missing.
            // Temporary storage uses a folder under the common application data folder keyed by
            // UniqueId and returns it as a Local record. S3 returns a key prefix without touching
            // any store. Any other storage type throws ArgumentOutOfRangeException.
            FileStorageRecordLocation location = profileConfig.ProfileStorageType; 
            switch (location) {
                case FileStorageRecordLocation.Local:
                {
                    string root_dir = getRootProfileDirectoryForApplicationName(profileConfig);
                    FileUtils.EnsureDirectoryExists(root_dir);
                    string path = getLocalProfileDirectory(root_dir, profileConfig);
                    FileUtils.EnsureDirectoryExists(path);
                    return new FileStorageRecord(FileStorageRecordLocation.Local, path);
                }
                case FileStorageRecordLocation.Temporary:
                {
                    // This root does not include the application name, so temporary profiles of
                    // all applications share it and are separated only by UniqueId.
                    string rootDirectory = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Obnotix"), "Temp");
                    string temp_local_directory = Path.Combine(rootDirectory, "Data Files", profileConfig.UniqueId.ToString());
                    Directory.CreateDirectory(temp_local_directory);
                    return new FileStorageRecord(FileStorageRecordLocation.Local, temp_local_directory);
                }
                case FileStorageRecordLocation.AmazonS3:
                {
                    string path = getAmazonS3ProfilePath(profileConfig);
                    return new FileStorageRecord(FileStorageRecordLocation.AmazonS3, path);
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        private static string getLocalProfileDirectory(string rootProductApplicationData, ProfileDBConfig profileConfig)
        {
            return Path.Combine(rootProductApplicationData, string.Format("Data Files\\{0}", profileConfig.UniqueId));
        }

        private static string getAmazonS3ProfilePath(ProfileDBConfig profileConfig)
        {
            // Example: application "App" with UniqueId U gives "Storage Profiles/App/U/", which
            // always ends in a slash.
            string path = "Storage Profiles" + "/";
            path += string.Format("{0}/{1}/", profileConfig.ApplicationName, profileConfig.UniqueId);
            return path;
        }

        public static FileStorageRecord OLD_GetProfileDirectory(ProfileDBConfig profileConfig)
        {
            // Same dispatch as GetProfileDirectory but using the name-based paths. There is no
            // Temporary case here, so that storage type throws.
            FileStorageRecordLocation location = profileConfig.ProfileStorageType;
            switch (location)
            {
                case FileStorageRecordLocation.Local:
                    {
                        string root_dir = getRootProfileDirectoryForApplicationName(profileConfig);
                        FileUtils.EnsureDirectoryExists(root_dir);
                        string path = OLD_getLocalProfileDirectory(root_dir, profileConfig.ApplicationName, profileConfig.ProfileName);
                        FileUtils.EnsureDirectoryExists(path);
                        return new FileStorageRecord(FileStorageRecordLocation.Local, path);
                    }
                case FileStorageRecordLocation.AmazonS3:
                    {
                        string path = OLD_getAmazonS3ProfilePath(profileConfig);
                        return new FileStorageRecord(FileStorageRecordLocation.AmazonS3, path);
                    }
            }
            throw new ArgumentOutOfRangeException();
        }

        private static string getRootProfileDirectoryForApplicationName(ProfileDBConfig profileConfig)
        {
            return getRootProfileDirectoryForApplicationName(profileConfig.ApplicationName);
        }

        private static string OLD_getAmazonS3ProfilePath(ProfileDBConfig profileConfig)
        {
            // Example: company id C, application A and profile P give "avcloud/C/A/P/"; a null or
            // empty company id drops that segment.
            string path = string.Format("avcloud/");
            if (!string.IsNullOrEmpty(profileConfig.CompanyId))
            {
                path += string.Format("{0}/", profileConfig.CompanyId);
            }
            path += string.Format("{0}/{1}/", profileConfig.ApplicationName, profileConfig.ProfileName);
            return path;
        }

        private static string OLD_getLocalProfileDirectory(string rootProductApplicationData, string applicationName, string profileName)
        {
            // Creates the directory before returning it; only the profile name becomes part of the
            // path.
            var profile_local_directory = Path.Combine(rootProductApplicationData, string.Format("Data Files\\{0}", profileName));
            FileUtils.EnsureDirectoryExists(profile_local_directory);
            return profile_local_directory;
        }

        private static string getRootProfileDirectoryForApplicationName(string applicationName)
        {
            // The production flag is false only while the backup-utility constant is set.
            bool is_production_environment = (AvalancheConstants.IsObnotixBackupUtility == false);
            return Utilities.GetProductApplicationData(applicationName, is_production_environment);
        }

        public static bool IsDebugProfileManager(this ProfileManager profileManager)
        {
            // Returns false for every manager it is called on.
            return false;
        }
    }
}
