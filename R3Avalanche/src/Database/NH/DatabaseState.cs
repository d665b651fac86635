using System.Data.SQLite;
using NHibernate;
using Npgsql;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Utils.LogWriters;

namespace R3.Avalanche.Database.NH
{
	/// <summary>
	/// Result of probing a database: the server cannot be reached, the database is missing, or it
	/// is usable.
	/// </summary>
	public enum DatabaseState
	{
		/// <summary>
		/// Database server is not running or cannot be connected to.
		/// </summary>
		DatabaseOffline,
		/// <summary>
		/// Database does not exist.
		/// </summary>
		DatabaseDoesNotExist,
		/// <summary>
		/// Database is accessible
		/// </summary>
		DatabaseOk,
	}
}
