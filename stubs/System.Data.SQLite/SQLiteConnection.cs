// Stand-in for System.Data.SQLite's SQLiteConnection: hands on to Mono.Data.Sqlite's SqliteConnection.
// Debian's libsqlite3 has no encryption codec, so a Password in the connection string is not applied.
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteConnection : DbConnection
    {
        private string _connectionString;
        internal readonly SqliteConnection Inner = new SqliteConnection();

        public SQLiteConnection() { }

        public SQLiteConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                var builder = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                builder.Remove("Password");
                Inner.ConnectionString = builder.ConnectionString;
            }
        }

        public static void ClearAllPools() { SqliteConnection.ClearAllPools(); }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void Open()
        {
            Inner.Open();
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            var previous = Inner.State;
            Inner.Close();
            if (previous != ConnectionState.Closed)
                OnStateChange(new StateChangeEventArgs(previous, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SQLiteTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() { return new SQLiteCommand { Connection = this }; }

        public override DataTable GetSchema() { return Inner.GetSchema(); }
        public override DataTable GetSchema(string collectionName) { return Inner.GetSchema(collectionName); }
        public override DataTable GetSchema(string collectionName, string[] restrictionValues) { return Inner.GetSchema(collectionName, restrictionValues); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Copies database sourceName of this connection over destinationName of destination with SQLite's online
        /// backup API, pages at a time (-1: all at once). Both databases are reached by their files.
        /// </summary>
        public void BackupDatabase(SQLiteConnection destination, string destinationName, string sourceName, int pages, SQLiteBackupCallback callback, int retryMilliseconds)
        {
            IntPtr source = open(fileOf(Inner)), target = open(fileOf(destination.Inner));
            try
            {
                IntPtr backup = sqlite3_backup_init(target, destinationName, source, sourceName);
                if (backup == IntPtr.Zero)
                    throw new SQLiteException(Marshal.PtrToStringAnsi(sqlite3_errmsg(target)));
                int rc;
                // retryMilliseconds is not used: a busy or locked step ends the loop and the call
                // throws. System.Data.SQLite instead waits that many milliseconds and steps again.
                do
                {
                    rc = sqlite3_backup_step(backup, pages);
                    // The callback always gets 0 remaining pages, 0 total pages and retry false
                    // here. System.Data.SQLite passes the page counts SQLite reports after each
                    // step, and sets retry when a step found the database busy or locked.
                    if (callback != null && rc == SQLITE_OK && !callback(this, sourceName, destination, destinationName, pages, 0, 0, false))
                        break;
                } while (rc == SQLITE_OK);
                int finish = sqlite3_backup_finish(backup);
                if ((rc != SQLITE_DONE && rc != SQLITE_OK) || finish != SQLITE_OK)
                    throw new SQLiteException(Marshal.PtrToStringAnsi(sqlite3_errmsg(target)));
            }
            finally
            {
                sqlite3_close(source);
                sqlite3_close(target);
            }
        }

        private static string fileOf(SqliteConnection connection)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            object file;
            return builder.TryGetValue("Data Source", out file) || builder.TryGetValue("DataSource", out file) ? Convert.ToString(file) : connection.DataSource;
        }

        private static IntPtr open(string file)
        {
            IntPtr db;
            if (sqlite3_open(file, out db) != SQLITE_OK)
                throw new SQLiteException("Unable to open database file " + file);
            return db;
        }

        private const int SQLITE_OK = 0, SQLITE_DONE = 101;
        [DllImport("sqlite3", CharSet = CharSet.Ansi)] private static extern int sqlite3_open(string filename, out IntPtr db);
        [DllImport("sqlite3")] private static extern int sqlite3_close(IntPtr db);
        [DllImport("sqlite3")] private static extern IntPtr sqlite3_errmsg(IntPtr db);
        [DllImport("sqlite3", CharSet = CharSet.Ansi)] private static extern IntPtr sqlite3_backup_init(IntPtr destination, string destinationName, IntPtr source, string sourceName);
        [DllImport("sqlite3")] private static extern int sqlite3_backup_step(IntPtr backup, int pages);
        [DllImport("sqlite3")] private static extern int sqlite3_backup_finish(IntPtr backup);
    }

    public delegate bool SQLiteBackupCallback(SQLiteConnection source, string sourceName, SQLiteConnection destination, string destinationName, int pages, int remainingPages, int totalPages, bool retry);

    public class SQLiteException : DbException
    {
        public SQLiteException(string message) : base(message) { }
    }
}
