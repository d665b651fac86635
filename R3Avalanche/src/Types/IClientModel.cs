/*
 * Holds client-side state: the current user's details with a change event, account management
 * details, and login status. It also keeps licensed features, standalone and server-alive flags,
 * and the language. The estimated server clock is in UTC, alongside the server configuration and
 * addresses and the paths looked up by AppConfigKey. SyncRoot exposes an object for callers to
 * lock on.
 */
using System;

namespace R3.Avalanche.Types
{
    public interface IClientModel
    {
        event Action<UserDetails> CurrentUserChanged;

        UserDetails CurrentUserDetails { get; set; }
        AccountManagementDetails AccountManagementDetails { get; set; }
        string CurrentLogin { get; }
        bool IsLoggedIn { get; }
        object SyncRoot { get; }
        IAvalancheFeatures LicencedFeatures { get; set; }
        bool StandaloneMode { get; set; }
        bool ServerIsAlive { get; set; }
        string Language { get; }
        DateTime EstimatedServerSystemClockTimeUtc { get; }
        string GetPath(AppConfigKey key);
        bool PluginChecked { get; set; }
        string FriendlyServerAddress { get; }
        ServerConfiguration ServerConfiguration { get; set; }
        string DefaultPluginsPath { get; }
        string ServerIpAddress { get; set; }
    }
}
