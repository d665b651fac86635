/*
 * Implements IProfileUtils as an instance wrapper. Most members forward to the static
 * ProfileUtils, while deleting, duplicating and building database profiles are done here. The
 * constructor receives a keyed index from NHDBType to IDBProfile. CreateDBProfile maps a profile's
 * DatabaseEngine to an NHDBType, takes the matching IDBProfile and has it generate the configured
 * profile. EnsureProfileDeleted and DuplicateProfile both build their database profiles through
 * CreateDBProfile and then handle the profile's stored files through a file manager.
 */
using System;
using Autofac.Features.Indexed;
using NHibernate;
using R3.Avalanche.Server;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH
{
    public class ProfileUtilsAdapter : IProfileUtils
    {
        /// <summary>
        /// An Autofac keyed index read only through TryGetValue in CreateDBProfile. An NHDBType
        /// with no registered IDBProfile surfaces there as a NotImplementedException.
        /// </summary>
        private readonly IIndex<NHDBType, IDBProfile> _databaseProfileProviders;

        public ProfileUtilsAdapter(IIndex<NHDBType, IDBProfile> databaseProfileProviders)
        {
            _databaseProfileProviders = databaseProfileProviders;
        }

        public void EnsureProfileDeleted(IProfileManager manager, ProfileDBConfig suggestedConfig, string serverOwnerName, ICapabilityProvider capabilityProvider)
        {
            // When no stored profile has the suggested id, the method returns at once, and no
            // database, profile record or directory is touched.
            var profile = manager.GetProfileBasedOnId(suggestedConfig.UniqueId);
            if (profile == null) return;

            var fs = new FileSystemRecordManager(capabilityProvider, serverOwnerName);
            // The database profile is built from the stored profile, not from suggestedConfig,
            // with no managed cluster location.
            var dbProfile = CreateDBProfile(profile, capabilityProvider, serverOwnerName, null);

            // The order is: drop the database, then remove the profile record, then delete the
            // files. The directory comes from suggestedConfig, and if an earlier step throws, the
            // later ones do not run.
            dbProfile.EnsureDBDeleted(fs);
            manager.DeleteProfile(profile.UniqueId);
            FileStorageRecord directory = ProfileConstants.GetFileStorageDirectory(suggestedConfig);
            fs.DirectoryDelete(directory);
        }

        public IDBProfile CreateDBProfile(ProfileDBConfig profileConfig, ICapabilityProvider capabilityProvider, string serverOwnerName,
            IDatabaseConfigurationInfo managedDbClusterLocation, bool isCloudServer = false)
        {
            //Most DBs rely on the directory structure to exist, this makes sure it exists if needed (NoOp for folder based DB's).
            FileStorageRecord profileDirectoryPath = ProfileConstants.GetProfileDirectory(profileConfig);
            // The profile directory is ensured before the engine type is resolved. An unsupported
            // engine therefore still leaves the directory created before the exception below is
            // thrown.
            new FileSystemRecordManager(capabilityProvider, serverOwnerName).EnsureSupportLocation(profileDirectoryPath.Location);

            //Create the target NHDBType for IoC resolution.
            NHDBType targetDBType = getDatabaseTypeFromEngineType(profileConfig.DatabaseEngine);            

            IDBProfile dbProfile;
            // A missing registration for the mapped type throws with the engine name in the
            // message, rather than returning null.
            if (!_databaseProfileProviders.TryGetValue(targetDBType, out dbProfile))
                throw new NotImplementedException(string.Format("Can't find the implementation for" +
                    " database configuration of type {0}", profileConfig.DatabaseEngine));

            // based on the engine type create the correct parameter object
            return dbProfile.GenerateConfiguration(profileConfig, capabilityProvider, serverOwnerName, managedDbClusterLocation, profileDirectoryPath, isCloudServer);
        }

        /// <summary>
        /// Maps the stored engine setting to the key used for IoC lookup. This is a many-to-one
        /// mapping, and unlisted values throw rather than fall back.
        /// </summary>
        private NHDBType getDatabaseTypeFromEngineType(DatabaseEngineType engineType)
        {
            switch (engineType)
            {
                case DatabaseEngineType.NoStatisticsToSQLite:
                    return NHDBType.NoStatisticsTosqlite;
                case DatabaseEngineType.DistributedPostgreSQL:
                    return NHDBType.DistributedPostgreSQL;
                // Both of these engine types resolve to the same Postgres IDBProfile, so they
                // share one implementation.
                case DatabaseEngineType.PostgreSQL_911:
                case DatabaseEngineType.LegacyPostgreSQL:
                    return NHDBType.Postgres;
                case DatabaseEngineType.SQLite:
                    return NHDBType.sqlite;
                case DatabaseEngineType.SQLite_InMemory:
                    return NHDBType.SqliteInMemory;
                default:
                    throw new NotImplementedException(string.Format("Can't find the implementation for" +
                        " database configuration of type {0}", engineType));
            }
        }

        public db_user CreateNewUser(string username, string email, string firstname, string lastname, string passwordString)
        {
            return ProfileUtils.CreateNewUser(username, email, firstname, lastname, passwordString);
        }

        /// <summary>
        /// createIfMissing keeps its default of false here, so the local database directory is not
        /// created by this call.
        /// </summary>
        public IProfileManager GetDefaultLocalProfileManager(string applicationName)
        {
            return ProfileUtils.GetDefaultLocalProfileManager(applicationName);
        }
        
        public bool IsProfileNameValid(string newProfileName)
        {
            return ProfileUtils.IsProfileNameValid(newProfileName);
        }

        public void RenameProfile(IProfileManager profileManager, ProfileDBConfig selectedProfile, string newProfileName)
        {
            ProfileUtils.RenameProfile(profileManager, selectedProfile, newProfileName);
        }

        public ProfileDBConfig DuplicateProfile(IProfileManager profileManager, ProfileDBConfig sourceProfile, FileSystemRecordManager fileManager, ProfileDBConfig newProfile)
        {
            //Profiles need unique Alias and Guid.
            newProfile.UniqueId = Guid.NewGuid();
            // A new UniqueId and a GUID alias keep the copy from colliding with the source. The
            // copy starts inactive.
            newProfile.Alias = Guid.NewGuid().ToString();
            newProfile.IsActive = false;
            // The profile returned by CreateProfile replaces the argument, and the destination
            // storage directory is worked out from that returned profile.
            newProfile = profileManager.CreateProfile(newProfile);

            var sourceStorageLocation = ProfileConstants.GetFileStorageDirectory(sourceProfile);
            var destinationStorageLocation = ProfileConstants.GetFileStorageDirectory(newProfile);

            // Null capability provider, owner name and cluster location are passed on to
            // FileSystemRecordManager and GenerateConfiguration.
            IDBProfile sourceDBProfile = CreateDBProfile(sourceProfile, null, null, null);
            // EnsureDBCompatible runs on the source only, before its session factory is created
            // for the copy.
            sourceDBProfile.EnsureDBCompatible(null, true);

            IDBProfile destinationDBProfile = CreateDBProfile(newProfile, null, null, null);

            var sourceSessionFactory = sourceDBProfile.CreateNewSessionFactory();
            var destinationSessionFactory = destinationDBProfile.CreateNewSessionFactory();
            // The database is copied before the files. If this copy throws, the new profile record
            // already exists and no files have been copied.
            AvalancheDbCopier.CopyAvalancheDb(sourceSessionFactory, destinationSessionFactory);

            fileManager.CopyDirectory(sourceStorageLocation, destinationStorageLocation);
            return newProfile;
        }

        public void CopyProfile(FileSystemRecordManager fileManager, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            ProfileUtils.CopyProfile(fileManager, sourceFactory, sourceStorageLocation, destinationFactory, destinationStorageLocation);
        }

        /// <summary>
        /// The S3 variant creates the destination directory when it is missing and waits for it to
        /// appear before copying files.
        /// </summary>
        public void CopyProfile(AmazonS3FileStorageAdapter adapter, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            ProfileUtils.CopyProfile(adapter, sourceFactory, sourceStorageLocation, destinationFactory, destinationStorageLocation);
        }

        public void CopyProfileDumpAndRestore(AmazonS3FileStorageAdapter adapter, string sourceFactory, FileStorageRecord sourceStorageLocation, string destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            ProfileUtils.CopyProfileDumpAndRestore(adapter, sourceFactory, sourceStorageLocation, destinationFactory, destinationStorageLocation);
        }
    }
}
