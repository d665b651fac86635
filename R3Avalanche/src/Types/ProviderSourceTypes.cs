namespace R3.Avalanche.Types
{
    /// <summary>
    /// BuiltIn is 0, so it is the default provider type.
    /// </summary>
    public enum ProviderSourceTypes
    {
        BuiltIn,
        Orchard,
        Unknown,
        Undefined,

        // The names the user store gives a local account.
        None = BuiltIn,
        NotAssociated = BuiltIn
    }
}
