// Stand-in for System.Data.SQLite's SQLiteCommand, SQLiteTransaction, SQLiteFactory and SQLiteConnectionStringBuilder:
// each hands on to its Mono.Data.Sqlite counterpart.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite
{
    public class SQLiteCommand : DbCommand
    {
        private readonly SqliteCommand _inner = new SqliteCommand();
        private DbConnection _connection;
        private DbTransaction _transaction;

        public SQLiteCommand() { }

        public SQLiteCommand(string commandText, SQLiteConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get { return _inner.DesignTimeVisible; } set { _inner.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                var wrapper = value as SQLiteConnection;
                _inner.Connection = wrapper != null ? wrapper.Inner : (SqliteConnection)value;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = value;
                var wrapper = value as SQLiteTransaction;
                _inner.Transaction = wrapper != null ? wrapper.Inner : (SqliteTransaction)value;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return _inner.ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return _inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return _inner.ExecuteScalar(); }
        public override void Prepare() { _inner.Prepare(); }
        public override void Cancel() { _inner.Cancel(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SQLiteTransaction : DbTransaction
    {
        private readonly SQLiteConnection _connection;
        internal readonly SqliteTransaction Inner;

        internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// CreateDataAdapter and CreateCommandBuilder are not overridden, so they give the
    /// DbProviderFactory default of null, whereas System.Data.SQLite returns its own adapter and
    /// command builder.
    /// </summary>
    public sealed class SQLiteFactory : DbProviderFactory
    {
        public static readonly SQLiteFactory Instance = new SQLiteFactory();

        public override DbConnection CreateConnection() { return new SQLiteConnection(); }
        public override DbCommand CreateCommand() { return new SQLiteCommand(); }
        /// <summary>
        /// This returns Mono.Data.Sqlite's SqliteParameter. SQLiteCommand's CreateDbParameter and
        /// ExecuteDbDataReader also hand out Mono types, so a cast to System.Data.SQLite's
        /// SQLiteParameter or SQLiteDataReader fails here. The real factory and command return
        /// those types.
        /// </summary>
        public override DbParameter CreateParameter() { return new SqliteParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new SQLiteConnectionStringBuilder(); }
    }

    public class SQLiteConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource { get { return get("Data Source"); } set { this["Data Source"] = value; } }
        public int Version { get { return int.Parse(get("Version") ?? "3"); } set { this["Version"] = value; } }
        public string Password { get { return get("Password"); } set { this["Password"] = value; } }

        private string get(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) ? Convert.ToString(value) : null;
        }
    }
}
