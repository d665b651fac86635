namespace R3.Avalanche.Server
{
    /// <summary>
    /// The kind of database engine used by a profile
    /// </summary>
    public enum DatabaseEngineType
    {
        /// <summary>
        /// ManagedSQLite is zero, so it is the engine of an unset value.
        /// </summary>
        ManagedSQLite,
        ManagedPostgres911,
        RemotePostgres,
        MsSql,
        InMemory,
        NoStatisticsToSQLite,
        DistributedPostgreSQL,

        // The names the database layer gives the engines above.
        SQLite = ManagedSQLite,
        SQLite_Local = ManagedSQLite,
        DB_SQLITE = ManagedSQLite,
        PostgreSQL_911 = ManagedPostgres911,
        DB_POSTGRESQL_MANAGED = ManagedPostgres911,
        LegacyPostgreSQL = RemotePostgres,
        DB_POSTGRESQL_UNMANAGED = RemotePostgres,
        ExternalJDBC = RemotePostgres,
        DB_MSSQL2012 = MsSql,
        SQLite_InMemory = InMemory
    }
}
