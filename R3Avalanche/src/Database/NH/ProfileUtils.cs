using System;
using System.IO;
using System.Linq;
using System.Threading;
using NHibernate;
using R3.Avalanche.Server;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH
{
    /// <summary>
    /// Static helpers for users, the local profile manager, profile names, and copying a profile's
    /// database and stored files.
    /// </summary>
    public static class ProfileUtils
    {
        /// <summary>
        /// Builds an unsaved user holding every UserPermission value, marked non-deletable and with
        /// no external provider.
        /// </summary>
        public static db_user CreateNewUser(string username, string email, string firstname, string lastname, string passwordString)
        {
            var newUser = new db_user();
            //Login id should be a guid. Login cannot be changed after a user has been saved to the database
            //so force it to be a guid to avoid the case where two admins on different servers can't sync their databases because one of their logins has been used by another account
            newUser.login = Guid.NewGuid().ToString();
            newUser.username = username;
            newUser.emailaddress = email;
            newUser.firstname = firstname;
            newUser.lastname = lastname;
            // Every value of the UserPermission enum is included, so a newly added permission is
            // granted automatically.
            newUser.permissions = new UserPermissions(StructureUtils.ConvertAll(Enum.GetValues(typeof(UserPermission)), permission => (UserPermission)permission).ToArray()).AsInteger;
            newUser.deletable = false;
            newUser.providersourcetype = ProviderSourceTypes.None;
            newUser.providersourceid = null;

            // A null password leaves the password field unset instead of storing an empty one; the
            // ?? fallback inside can never apply.
            if (passwordString != null)
            {
                newUser.password = new PasswordString(passwordString ?? "") + "";
            }

            return newUser;
        }

        /// <summary>
        /// Runs the local migration check before resolving the path, so the path refers to the
        /// migrated layout.
        /// </summary>
        public static IProfileManager GetDefaultLocalProfileManager(string applicationName, bool createIfMissing = false)
        {
            //Check to see if local profile migration is required and provide option to migrate?
            ProfileUpgradeUtils.PerformLocalProfileMigrationIfRequired(applicationName);

            FileInfo localDBPath = ProfileConstants.GetDefaultLocalProfileDBFile(applicationName);

            // Only the directory is created; the SQLite file itself is left for the configuration
            // to create on first use.
            if (createIfMissing && localDBPath != null && localDBPath.Directory != null)
            {
                localDBPath.Directory.Create();
            }

            // Throws if GetDefaultLocalProfileDBFile returned null, because the guard above
            // protects only the directory creation.
            IDatabaseConfigurationInfo managerConfiguration = NHDBConfiguration.CreateSQLiteConfiguration(localDBPath.FullName);
            return new ProfileManager { DbConfiguration = managerConfiguration };
        }

        /// <summary>
        /// Accepts only letters, digits, underscore and space, so a name such as "Team 1_a" passes
        /// and "a-b" fails; whitespace-only names like "  " also pass.
        /// </summary>
        public static bool IsProfileNameValid(string newProfileName)
        {
            //Don't allow empty profile names.
            if (string.IsNullOrEmpty(newProfileName))
                return false;

            for (int i = 0; i < newProfileName.Length; i++)
            {
                char curChar = newProfileName[i];
                if (!Char.IsLetterOrDigit(curChar) && curChar != '_' && curChar != ' ')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Mutates the passed config in place before saving, so the caller's object shows the new
        /// name even if SaveProfile throws.
        /// </summary>
        public static void RenameProfile(IProfileManager profileManager, ProfileDBConfig selectedProfile, string newProfileName)
        {
            selectedProfile.ProfileName = newProfileName;
            profileManager.SaveProfile(selectedProfile);
        }

        /// <summary>
        /// The database is copied before the files; no check is made that the destination directory
        /// exists first.
        /// </summary>
        public static void CopyProfile(FileSystemRecordManager fileManager, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            //Copy the DB and wait for the response.
            AvalancheDbCopier.CopyAvalancheDb(sourceFactory, destinationFactory);

            //Copy the Files
            fileManager.CopyDirectory(sourceStorageLocation, destinationStorageLocation);
        }

        /// <summary>
        /// S3 variant; unlike the file system overload it ensures the destination directory exists
        /// before copying files.
        /// </summary>
        public static void CopyProfile(AmazonS3FileStorageAdapter adapter, ISessionFactory sourceFactory, FileStorageRecord sourceStorageLocation, ISessionFactory destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            //Copy the DB and wait for the response.
            AvalancheDbCopier.CopyAvalancheDb(sourceFactory, destinationFactory);

            //Copying over some files would cause a profile to break because it's expecting RCML_Exercises to exist. This check ensures that 
            //the RCML_Exercises folder exists prior to copying over files.
            if (!adapter.DirectoryExists(destinationStorageLocation))
            {
                adapter.CreateDirectory(destinationStorageLocation);
                //At times, the CopyDirectory below was called asynchronously and would fail because it was called prior to the newly created folder
                //getting assigned. This check will wait until the DirectoryExists returns true or 30 seconds elapses prior to continuing.
                for (var i = 0; i < 30; i++)
                {
                    if (adapter.DirectoryExists(destinationStorageLocation))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }

            //Copy the Files
            adapter.CopyDirectory(sourceStorageLocation, destinationStorageLocation);
        }

        /// <summary>
        /// Variation where the argument sourceFactory is now a connection string to a CP5 database.
        /// This variation will dump the DB then perform a restore from the dumpfile.
        /// </summary>
        public static void CopyProfileDumpAndRestore(AmazonS3FileStorageAdapter adapter, string sourceFactory, FileStorageRecord sourceStorageLocation, string destinationFactory, FileStorageRecord destinationStorageLocation)
        {
            //Copy the DB and wait for the response.
            AvalancheDbCopier.CloneDatabaseUsingDumpAndRestore(sourceFactory, destinationFactory);

            //Copying over some files would cause a profile to break because it's expecting RCML_Exercises to exist. This check ensures that 
            //the RCML_Exercises folder exists prior to copying over files.
            if (!adapter.DirectoryExists(destinationStorageLocation))
            {
                adapter.CreateDirectory(destinationStorageLocation);
                //At times, the CopyDirectory below was called asynchronously and would fail because it was called prior to the newly created folder
                //getting assigned. This check will wait until the DirectoryExists returns true or 30 seconds elapses prior to continuing.
                for (var i = 0; i < 30; i++)
                {
                    if (adapter.DirectoryExists(destinationStorageLocation))
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
            //Copy the Files
            adapter.CopyDirectory(sourceStorageLocation, destinationStorageLocation);
        }
    }
}
