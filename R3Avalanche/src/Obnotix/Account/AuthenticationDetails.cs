using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Obnotix.Account
{
    /// <summary>
    /// protobuf-net identifies fields by these numbers, so changing or reusing one breaks reading
    /// data written earlier.
    /// </summary>
    [ProtoContract]
    [System.Serializable]
    public class AuthenticationDetails
    {
        /// <summary>
        /// Current user login (validated)
        /// </summary>
        [ProtoMember(2)]
        public string UserLogin { get; set; }

        /// <summary>
        /// Individual user token returned from succesful login (validated)
        /// </summary>
        [ProtoMember(3)]
        public string AuthenticationToken { get; set; }

        /// <summary>
        /// Timespan before authentication token expires
        /// </summary>
        [ProtoMember(4)]
        public TimeSpan AuthenticationExpiry { get; set; }

        /// <summary>
        /// Scopes authorised for user (eg basic, premium)
        /// Null if scopes are not enforced
        /// </summary>
        [ProtoMember(5)]
        public List<string> AuthorisedScopes { get; set; }

        /// <summary>
        /// Set only by the real client, which leaves AuthorisedScopes null; the simulation leaves
        /// this null.
        /// </summary>
        [ProtoMember(6)]
        public string RefreshToken { get; set; }

        public override string ToString()
        {
            // For example, scopes basic and paid print as "basic|paid".
            var scopes = AuthorisedScopes != null ? String.Join("|", AuthorisedScopes) : "[no scopes]";
            return string.Format("UserLogin: {0}\r\n AuthenticationToken: {1}\r\n AuthenticationExpiry: {2}\r\n AuthorisedScopes: {3}\r\n RefreshToken: {4}", UserLogin, AuthenticationToken, AuthenticationExpiry, scopes, RefreshToken);
        }
    }
}
