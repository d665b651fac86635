using System.IO;
using NHibernate;
using NHibernate.AutoMigration;
using NHibernate.Cfg;
using R3.Avalanche.Server;
using R3.Avalanche.Database;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH
{
	#region IDatabaseConfigurationInfo Types
	public enum NHDBType
	{
		SQLite,
		Postgres,
		MySQL,
		MSSQL,
		InMemory,

		// The names the engine profiles and the migrations give the types above.
		ManagedSqlite = SQLite,
		sqlite = SQLite,
		NoStatisticsTosqlite = SQLite,
		Postgres911 = Postgres,
		DistributedPostgreSQL = Postgres,
		ExternalMySQL = MySQL,
		MsSql2012 = MSSQL,
		SqliteInMemory = InMemory
	}
	public interface IDatabaseConfigurationInfo
	{
		NHDBType DbType { get; }

		string ConnectionString { get; }
	}
	#endregion

	public interface IDBProfile
	{
		#region IDBProfile Types Needed for Interface
		ProfileDBConfig ProfileConfig { get; set; }
		IDatabaseConfigurationInfo DBConfig { get; set; }
		FileInfo DatabaseFile { get; set; }
		#endregion

		/// <summary>
		/// DO *NOT* USE THIS METHOD. THIS BUILDS AN UNMANAGED SESSION FACTORY ON THE *SERVER*
		/// </summary>
		ISessionFactory DefaultSessionFactory { get; }

		IDBProfile Clone();
		/// <summary>
		/// isCloudServer is false when omitted. Optional defaults are compiled into each call site,
		/// so changing the default needs the callers rebuilt.
		/// </summary>
		IDBProfile GenerateConfiguration(ProfileDBConfig profileConfig, R3.Avalanche.Types.ICapabilityProvider capabilityProvider, string serverOwnerName, IDatabaseConfigurationInfo managedDbClusterLocation, FileStorageRecord profileDirectory, bool isCloudServer = false);
		/// <summary>
		/// Upgrades are gated by allowDbUpgrade and requireUpgradeConfirmation. Progress is
		/// reported to statusTarget.
		/// </summary>
		void EnsureDBCompatible(IDatabaseUpgradeStatusTarget statusTarget = null, bool allowDbUpgrade = true, ICapabilityProvider capabilityProvider = null, string serverOwnerName = null, bool requireUpgradeConfirmation = false);
		bool DoesDatabaseExist(FileSystemRecordManager fileManager);
		bool Internal_EnsureDBExists(FileSystemRecordManager fileManager);
		void Internal_FinalizeInitDB(FileSystemRecordManager fileManager);
		void Internal_RenameDatabaseUsingProfileName(string newProfileName, FileSystemRecordManager fileManager);
		void EnsureDBDeleted(FileSystemRecordManager fileManager);
		void Internal_MarkDatabaseInitialised(FileSystemRecordManager fileManager);
		/// <summary>
		/// DO *NOT* USE THIS METHOD. THIS BUILDS AN UNMANAGED SESSION FACTORY ON THE *SERVER*
		/// </summary>
		ISessionFactory CreateNewSessionFactory();
	}
}
