/*
 * Declares the latest storage version, 27, which StorageVersionCompatibility returns for software
 * newer than 5.0. It also declares an initial upgrade version of 19, alongside private version
 * fields and a map from version numbers to nicknames.
 */
using System.Collections.Generic;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Types;
using NHibernate;
using Autofac;
using System.Windows.Forms;
using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Store.NH;
using R3.Avalanche.Store;

namespace R3.Avalanche.Upgrade
{
	public class DatabaseUpgradeManager
	{
		public const int LATEST_STORAGE_VERSION = 27;
		
		public const int INITIAL_DB_UPGRADE_VERSION = 19;
		
		private int currentStorageVersion;
		private int runningSoftwareStorageVersion;
		private Dictionary<int, string> storageVersionNicknames;
		
	}
}
