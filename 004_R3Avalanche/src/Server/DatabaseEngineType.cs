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
        InMemory
    }
}
