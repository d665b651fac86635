using NHibernate;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Server;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    public interface IProfileUtils
    {
        /// <summary>
        /// Ensure that someone using the manager to create a profile on this type of disk
        /// doesn't get any "already exists" type results.
        /// </summary>
        void EnsureProfileDeleted(IProfileManager manager, ProfileDBConfig suggestedConfig, string serverOwnerName = null, ICapabilityProvider capabilityProvider = null);

        /// <summary>
        /// isCloudServer defaults to false. Optional defaults are compiled into each caller, so
        /// changing it means rebuilding the callers.
        /// </summary>
        IDBProfile CreateDBProfile(ProfileDBConfig profileConfig, ICapabilityProvider capabilityProvider, string serverOwnerName, IDatabaseConfigurationInfo managedDbClusterLocation = null, bool isCloudServer = false);

        db_user CreateNewUser(string username, string email, string firstname, string lastname, string passwordString);

        IProfileManager GetDefaultLocalProfileManager(string applicationName);

        bool IsProfileNameValid(string newProfileName);

        void RenameProfile(IProfileManager profileManager, ProfileDBConfig selectedProfile, string newProfileName);

        /// <summary>
        /// Duplicates the Profile including users, user groups, playlists, scenarios, and lesson plans. For playlists we don't preseve the original creation date.
        /// We leave the following alone:
        /// - Simulations and Sessions (and session notes)
        /// - User accounts
        /// Returns the newProfile config, you will need to create a file storage record, copy and import the files, all within the created profile
        /// </summary>
        /// <param name="profileManager"></param>
        /// <param name="sourceProfile"></param>
        /// <param name="newProfile"></param>
        ProfileDBConfig DuplicateProfile(IProfileManager profileManager, ProfileDBConfig sourceProfile, FileSystemRecordManager fileManager, ProfileDBConfig newProfile);

        /// <summary>
        /// Copy a profile from a file system to another file system, can be used to move the profile from one computer to another.
        /// </summary>
        void CopyProfile(FileSystemRecordManager fileManager, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation);

        /// <summary>
        /// Overload for S3 storage: the adapter takes the place of the FileSystemRecordManager used
        /// by the other overload.
        /// </summary>
        void CopyProfile(AmazonS3FileStorageAdapter adapter, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation);

        /// <summary>
        /// Unlike the CopyProfile overloads, source and destination are given here as strings, not
        /// ISessionFactory objects.
        /// </summary>
        void CopyProfileDumpAndRestore(AmazonS3FileStorageAdapter adapter, string sourceFactory, FileStorageRecord sourceStorageLocation, string destinationFactory, FileStorageRecord destinationStorageLocation);
    }
}
