namespace R3.Avalanche.Types
{
    /// <summary>
    /// Identifies the database engine used to store Avdb files.
/// </summary>
    public enum OldDatabaseEngineType
    {
        /// <summary>
        /// User managed SQLite
        /// </summary>
        ManagedSQLite,
        /// <summary>
        /// The values are implicit: ManagedSQLite is 0, ManagedPostgres911 is 1 and External is 2.
        /// Reordering changes them.
        /// </summary>
        ManagedPostgres911,
        External
    }
}
