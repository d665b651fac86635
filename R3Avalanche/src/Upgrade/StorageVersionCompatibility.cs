/*
 * Maps a software release to the storage version it uses. Only major and minor are considered:
 * known releases come from a fixed table, anything newer than 5.0 gets the latest storage version,
 * and anything else throws.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Upgrade
{
    public sealed class StorageVersionCompatibility
    {
        private static Dictionary<Version, int> softwareVersionToStorageVersion = new Dictionary<Version, int>();

        private static void initialiseVersionMapping()
        {
            softwareVersionToStorageVersion[new Version(2, 0)] = 0;
            softwareVersionToStorageVersion[new Version(2, 1)] = 5;
            softwareVersionToStorageVersion[new Version(2, 2)] = 6;
            softwareVersionToStorageVersion[new Version(2, 3)] = 6;
            softwareVersionToStorageVersion[new Version(3, 0)] = 13;
            softwareVersionToStorageVersion[new Version(3, 1)] = 14;
            softwareVersionToStorageVersion[new Version(3, 2)] = 16;
            softwareVersionToStorageVersion[new Version(3, 3)] = 18;
            softwareVersionToStorageVersion[new Version(4, 0)] = 27;
            softwareVersionToStorageVersion[new Version(4, 1)] = 27;
            softwareVersionToStorageVersion[new Version(4, 2)] = 27;
            softwareVersionToStorageVersion[new Version(5, 0)] = 27;
        }
        
        /// <summary>
        /// Example: 4.1.3 is cut to 4.1, giving 27. The table is refilled on every call by
        /// overwriting its keys, so repeat calls leave it unchanged.
        /// </summary>
        public static int GetStorageVersion(Version softwareVersion)
        {
            initialiseVersionMapping();

            var strippedVersion = new Version(softwareVersion.Major, softwareVersion.Minor);

            if (softwareVersionToStorageVersion.ContainsKey(strippedVersion))
                return softwareVersionToStorageVersion[strippedVersion];
            // If we don't know what version we're running, then we're running a more recent version than we know about
            // so assume the latest version
            else if ( strippedVersion > new Version( 5, 0 ) )
            {
                return DatabaseUpgradeManager.LATEST_STORAGE_VERSION;
            }
            else
            {
                throw new Exception("The version of Avalanche you are running is not known. Please contact Obnotix for more information.");
            }
        }
    }
}
