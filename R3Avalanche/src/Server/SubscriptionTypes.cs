namespace R3.Avalanche.Server
{
    /// <summary>
    /// The source from which a subscription originates
    /// </summary>
    public enum SubscriptionForeignSource
    {
        /// <summary>
        /// Internal is zero, so it is the default source when none is set.
        /// </summary>
        Internal,
        FastSpring,
        BrainTree
    }

    /// <summary>
    /// The kind of a subscription record
    /// </summary>
    public enum SubscriptionRecordType
    {
        Plan,
        Addon
    }
}
