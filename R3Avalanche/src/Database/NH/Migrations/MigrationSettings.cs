/*
 * Holds the inputs the migrations read: the server owner name, the NHibernate session factory, the
 * database profile, the capability provider, the announcer, the legacy storage version store and
 * its version number, the assembly, and the FluentMigrator processor options and factory.
 */
using System.Reflection;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Processors;
using NHibernate;
using R3.Avalanche.Database.NH.Utils;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH.Migrations
{
    public class MigrationSettings
    {
        public string ServerOwnerName { get; set; }
        public ISessionFactory SessionFactory { get; set; }
        public IDBProfile DatabaseProfile { get; set; }
        public ICapabilityProvider CapabilityProvider { get; set; }
        public IAnnouncer Announcer { get; set; }

        /// <summary>
        /// Migration19To20 compares this number with its target version and skips its work when it
        /// is equal or higher.
        /// </summary>
        public int LegacyStorageVersion { get; set; }

        public StorageVersionStore LegacyStorageVersionService { get; set; }

        public Assembly Assembly { get; set; }

        // Implementation specific configuration
        public IMigrationProcessorOptions MigrationOptions { get; set; }
        public IMigrationProcessorFactory MigrationProcessorFactory { get; set; }
    }
}
