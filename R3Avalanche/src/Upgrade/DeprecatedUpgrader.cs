using System;
using System.Xml.Serialization;
using FluentMigrator;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Announcers;
using FluentMigrator.Runner.Initialization;
using FluentMigrator.Runner.Processors;
using NHibernate;
using NHibernate.SqlCommand;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Store;

namespace R3.Avalanche.Upgrade
{
    /// <summary>
    /// Stands in for an upgrade step between two storage versions that this software no longer
    /// performs; it only carries the version range and nickname.
    /// </summary>
    internal class DeprecatedUpgrader: IDatabaseVersionUpgrader
    {
        public int VersionFrom { get; private set; }
        public int VersionTo { get; private set; }
        public string TargetVersionNickname { get; private set; }
		
        public DeprecatedUpgrader( int versionFrom, int versionTo, string targetNickname )
        {
			// Deprecated upgrader does not actually do upgrades
			VersionFrom = versionFrom;
			VersionTo = versionTo;
			TargetVersionNickname = targetNickname;
        }

        /// <summary>
        /// Always throws, so an upgrade chain that reaches this step stops with the migration
        /// message instead of changing the session.
        /// </summary>
        public bool PerformUpgrade( ISession session, ref bool vacuumAfterUpgrade, ref string error_message, Action<float> displayProgress, IDBProfile targetDBProfile, ICapabilityProvider capabilityProvider, string serverOwnerName )
        {
			// Deprecated upgrader only used to determine if it is an old upgrade, in which case the user will have received
			// a box saying where to upgrade from, so does not need another message, and do not need to go through the process
			// of performing another message box, since this should never get called

			throw new DatabaseUpgradeFailedeException( "Your current database version requires migration to the new database format. Obnotix provides a separate utility that can carry out this migration for you. Please contact Obnotix for more information." );

        }
    }
}
