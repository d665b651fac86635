/*
 * Compares the storage version recorded in the database with the storage version mapped from the
 * running client's version, and returns true only on an exact match; an older or a newer database
 * both give false.
 */
using NHibernate;
using NHibernate.Dialect;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Upgrade;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Server.Upgraders
{
    public static class DatabaseUpgradeUtils
    {
        /// <summary>
        /// Simple check
        /// </summary>
        public static bool IsStorageVersionLatest(ISessionFactory sessionFactory)
        {
            StorageVersionStore svs = new StorageVersionStore(sessionFactory);
            int storedSchemaVersion = svs.GetCurrentStorageVersion();
            int maxStorageVersionOfClient = StorageVersionCompatibility.GetStorageVersion(VersionUtils.GetCurrentVersion());
            return storedSchemaVersion == maxStorageVersionOfClient;
        }
    }
}
