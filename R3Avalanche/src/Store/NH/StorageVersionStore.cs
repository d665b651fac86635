/*
 * Reads and records the database storage version through NHibernate. Each version is a row in the
 * storage-version table, and the highest number among those rows is taken as the current version.
 */
using System;
using NHibernate;
using NHibernate.Criterion;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;

namespace R3.Avalanche.Store.NH
{
    [Obsolete("StorageVersionStore is only used for checking the version of Avalanche prior to v5.0")]
    public class StorageVersionStore : IStorageVersionStore, IAvailabilityTestable
    {
        private readonly ISessionFactory _sessionFactory;

        public StorageVersionStore(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        /// <summary>
        /// Neither availability nor compatibility is checked here; both calls do nothing.
        /// </summary>
        public void TestAvailability()
        {
        }

        public void EnsureCompatibility()
        {
        }

        /// <summary>
        /// Returns the highest recorded version number. Any exception while querying yields
        /// int.MinValue, which is lower than any version that can be stored.
        /// </summary>
        public int GetCurrentStorageVersion()
        {
            try
            {
                using (var session = _sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    var criteria = session.CreateCriteria<db_storageversion>();

                    //just get the max version
                    criteria.SetProjection(Projections.Max("storageversionnumber"));

                    return criteria.UniqueResult<int>();
                }
            }
            catch (Exception)
            {
                return int.MinValue;
            }
        }

        /// <summary>
        /// Runs the static overload in its own transaction and commits it.
        /// </summary>
        public void UpdateStorageVersion(int newVersionNumber, DateTime upgradeTimestamp)
        {
            using (var session = _sessionFactory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                UpdateStorageVersion(session, newVersionNumber, upgradeTimestamp);
                transaction.Commit();
            }
        }
        
        /// <summary>
        /// Inserts a new row rather than updating one, so earlier versions remain and
        /// GetCurrentStorageVersion picks the largest number. Committing is left to the caller, so
        /// this can run inside the caller's transaction.
        /// </summary>
        public static void UpdateStorageVersion(ISession session, int newVersionNumber, DateTime upgradeTimestamp)
        {
            var storageVersion = new db_storageversion();
            storageVersion.storageversionnumber = newVersionNumber;
            storageVersion.versiondate = upgradeTimestamp.ToOADate();

            session.Save(storageVersion);
        }
    }
}
