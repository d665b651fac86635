/*
 * Runs a local PostgreSQL instance for the lifetime of the object. The constructor initialises the
 * data directory when needed, stops any server already running there, then starts it on the given
 * port. Dispose stops it and logs any failure instead of throwing.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Database.NH
{
    [Obsolete("This class is not used and can be deleted.")]
    public class VolatilePostgresDatabaseService : IDisposable
    {
        private readonly string dbDirectory;
        private readonly int listeningPort;

        public VolatilePostgresDatabaseService(string dbDirectory, string username, string password, int listeningPort)
        {
            this.dbDirectory = dbDirectory;
            this.listeningPort = listeningPort;

            // initialise the database directory if needed
            if (!ManagedPostgres911Utils.IsDBDirectoryInit(dbDirectory))
                ManagedPostgres911Utils.InitPostgresDB(dbDirectory, username, password);

            // Stopping first means a server left running in this directory is restarted on
            // listeningPort, rather than kept on its old settings.
            if (ManagedPostgres911Utils.IsDBStarted(dbDirectory))
                ManagedPostgres911Utils.StopDB(dbDirectory);

            ManagedPostgres911Utils.StartDB(dbDirectory, listeningPort);
        }

        public void Dispose()
        {
            try
            {
                ManagedPostgres911Utils.StopDB(dbDirectory);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so Dispose never throws even when
                // stopping fails.
                Devel.CriticalWriteException(ex);
            }
        }
    }
}
