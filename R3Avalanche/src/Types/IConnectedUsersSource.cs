namespace R3.Avalanche.Types
{
    /// <summary>
    /// Interface for the sources of info about connected users
    /// </summary>
    public interface IConnectedUsersSource
    {
        /// <summary>
        /// Logins only; IDisplayNameLookup maps a login to a display name.
        /// </summary>
        string[] ConnectedUserLogins { get; }
    }
}
