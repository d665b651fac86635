/*
 * Runs a throwaway Postgres server on a given port, with its data directory under the fast cache
 * directory and named after the port. It creates the requested database by connecting to the
 * default postgres database on 127.0.0.1. Dispose disposes the wrapped Postgres service. The
 * factory method reads the user id, password, port and database from a semicolon-separated
 * connection string.
 */
using System;
using System.IO;
using Npgsql;
using R3.Avalanche.Database.NH;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using Helpers=R3.Avalanche.Utils.StructureUtils;
using R3.Avalanche.Utils.LogWriters;

namespace R3.Avalanche.Server
{
	/// <summary>
	/// Starts a temporary Postgres service for the purpose of upgrading Avdb files.
	/// </summary>
	[Obsolete("This class is not used and can be deleted.")]
	public class TempPostgresDBService : IDisposable
	{
		private readonly VolatilePostgresDatabaseService postgresService;
		private readonly string dbDirectory;

		public TempPostgresDBService(int listenerPort, string username, string password, string databaseName)
		{
            // Putting the port in the name keeps instances on different ports apart, e.g. port
            // 5433 uses the directory tempdb5433.
            string dbName = string.Format("tempdb{0}", listenerPort);
			dbDirectory = Path.Combine(ConfigurationHub.FastCacheDirectory, dbName);
			postgresService = new VolatilePostgresDatabaseService(dbDirectory, username, password, listenerPort);
			string connectionString = new NpgsqlConnectionStringBuilder()
			{
				Host = "127.0.0.1",
				Port = listenerPort,
				Database = "postgres",
				Username = username,
				Password = password
			}.ToString();
			// Runs after the service object is built, so the server has to be accepting
			// connections on the port by this point.
			ManagedPostgres911Utils.CreateDatabase(connectionString, databaseName, username);
		}

		public void Dispose()
		{
			postgresService.Dispose();
		}

		/// <summary>
		/// Factory method that creates an instance of a Temp Postgress database service from the given
		/// connection string.
		/// </summary>
		public static TempPostgresDBService CreateFromPostgresConnectionString(string postgresConnectionString)
		{
			// Splits on ';' and then on '=', and lowercases the keys, so "User Id=x" and "user
			// id=x" both match; values keep their case.
			var keyValuePairs =
				Helpers.ConvertAll(postgresConnectionString.Split(new [] {";"}, StringSplitOptions.RemoveEmptyEntries),
				                                  asg => asg.Split(new[] {"="}, StringSplitOptions.RemoveEmptyEntries))
									   .ConvertToDictionary(token => token[0].ToLowerInvariant(), token => token[1]);
			string userName = keyValuePairs["user id"];
			string password = keyValuePairs["password"];
			// int.Parse throws FormatException when the port value is not a number.
			int port = int.Parse(keyValuePairs["port"]);
			string database = keyValuePairs["database"];

			return new TempPostgresDBService(port, userName, password, database);
		}
	}
}
