/*
 * Carries the data returned from a successful login: a server key, license entries, server
 * capabilities, account-management details and the user's own record.
 */
using System.Collections.Generic;

namespace R3.Avalanche.Types
{

    [System.Serializable]
    public class LoginUserResponse
    {
        public byte[] ServerSecurityKey { get; set; }
        public Dictionary<string,string> ClientLicense { get; set; }
        public ServerCapabilities Capabilities { get; set; }
        public AccountManagementDetails ManagementDetails { get; set; }
        public UserDetails User { get; set; }
    }
}
