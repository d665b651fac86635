/*
 * Keeps, per data type, a list of registered upgrade paths, each pairing an old and a new Version
 * with the ObjectUpgrader that converts between them. One static instance holds all registrations:
 * AddUpgradePath appends to that type's list in call order, and the static GetObjectUpgrader
 * searches the same instance and returns the chosen path's upgrader or null. The search takes the
 * first path, in registration order, whose old version equals the requested one or lies strictly
 * between the path's old and new versions. An inexact match is written to Trace and still used,
 * never rejected.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Utils
{
    internal class UpgradePathRegister
    {
        #region Singleton

        private static UpgradePathRegister global_register = new UpgradePathRegister();

        public static UpgradePathRegister MainInstance
        {
            get { return global_register; }
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Keyed by exact Type, so a path registered for a base type is not found when the lookup
        /// asks for a derived type.
        /// </summary>
        private readonly Dictionary<Type, List<UpgradePath>> typesToUpgradePaths = new Dictionary<Type, List<UpgradePath>>();

        #endregion

        #region Constructor

        private UpgradePathRegister()
        {
        }

        #endregion

        #region Internal class representing an upgrade path

        internal class UpgradePath
        {
            public UpgradePath(Type dataType, Version oldVersion, Version newVersion, ObjectUpgrader upgrader)
            {
                this.dataType = dataType;
                this.oldVersion = oldVersion;
                this.newVersion = newVersion;
                this.upgrader = upgrader;
            }

            #region private data

            private Type dataType;
            private Version oldVersion;
            private Version newVersion;
            private ObjectUpgrader upgrader;

            #endregion

            public Type DataType
            {
                get { return dataType; }
            }

            public Version OldVersion
            {
                get { return oldVersion; }
            }

            public Version NewVersion
            {
                get { return newVersion; }
            }

            public ObjectUpgrader Upgrader
            {
                get { return upgrader; }
            }
        }

        #endregion

        #region Methods for adding and searching for upgrade paths

        /// <summary>
        /// No duplicate check: a second path with the same old version is kept but never chosen,
        /// since the search returns the first match.
        /// </summary>
        public void AddUpgradePath(Type dataType, Version oldVersion, Version newVersion, ObjectUpgrader upgrader)
        {
            get_upgrade_path_list(dataType, true).Add(new UpgradePath(dataType, oldVersion, newVersion, upgrader));
        }

        public static ObjectUpgrader GetObjectUpgrader(Type dataType, Version oldVersion, Version newVersion)
        {
            UpgradePath upgradePath = global_register.get_suitable_upgrade_path(dataType, oldVersion, newVersion);
            if (upgradePath == null)
                return null;
            else
                return upgradePath.Upgrader;
        }

        #endregion

        #region private methods

        private UpgradePath get_suitable_upgrade_path(Type dataType, Version oldVersion, Version newVersion)
        {
            var upgradePathList = get_upgrade_path_list(dataType, false);
            if (upgradePathList != null)
                foreach (UpgradePath uPath in upgradePathList)
                    if (uPath.OldVersion.Equals(oldVersion))
                    {
                        // With a registered path 1.0 -> 2.0, a request for old 1.0 and new 1.5 is
                        // traced here but still returns that path; a request for new 3.0 returns
                        // it with no trace.
                        if (newVersion < uPath.NewVersion)
                            System.Diagnostics.Trace.WriteLine("Couldn't find exact new version match while trying to upgrade: " + dataType + " using closest available. Expected: " + newVersion + " but got: " + uPath.OldVersion + " -> " + uPath.NewVersion);
                        return uPath;
                    }
                    else if (oldVersion > uPath.OldVersion && oldVersion < uPath.NewVersion)
                    {
                        // Reached when the requested old version falls inside a path's range, e.g.
                        // old 1.5 against a path 1.0 -> 2.0; that path is then used as the nearest
                        // available.
                        System.Diagnostics.Trace.WriteLine("Couldn't find exact old version match while trying to upgrade: " + dataType + " using closest available. Expected: " + oldVersion + " but got: " + uPath.OldVersion + " -> " + uPath.NewVersion);

                        if (newVersion < uPath.NewVersion)
                            System.Diagnostics.Trace.WriteLine("Couldn't find exact new version match while trying to upgrade: " + dataType + " using closest available. Expected: " + newVersion + " but got: " + uPath.OldVersion + " -> " + uPath.NewVersion);
                        return uPath;
                    }
            return null;
        }

        /// <summary>
        /// Returns null when the type has no list and creation is off, which lets the lookup read
        /// without adding empty entries to the dictionary.
        /// </summary>
        private List<UpgradePath> get_upgrade_path_list(Type dataType, bool createIfNonExistant)
        {
            if (createIfNonExistant && !typesToUpgradePaths.ContainsKey(dataType))
                typesToUpgradePaths[dataType] = new List<UpgradePath>();

            return !typesToUpgradePaths.ContainsKey(dataType) ? null : typesToUpgradePaths[dataType];
        }

        #endregion
    }
}
