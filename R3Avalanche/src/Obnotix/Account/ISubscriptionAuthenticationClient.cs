/*
 * Contract for the remote authentication service: password login, token refresh and logout, each
 * sent with the user login, hardware id and machine name, plus the kinds of failure.
 */
using System.Security;

namespace Obnotix.Account
{
    public interface ISubscriptionAuthenticationClient
    {
        AuthenticationDetails AttemptLogin(string userLogin, string hardwareId, string machineName, SecureString securePassword);
        AuthenticationDetails RefreshAuthentication(string userLogin, string hardwareId, string machineName, string refreshToken);
        void Logout(string userLogin, string hardwareId, string machineName, string authenticationToken);

        string ForgotPasswordUrl { get; }
    }

    public enum SubscriptionAuthenticationFailureType
    {
        /// <summary>
        /// SubscriptionAuthenticationManager keeps the tokens only for this value; every other
        /// failure type clears them.
        /// </summary>
        AuthenticationServerUnreachable = 0,
        AuthenticationServerUnexpectedResponse = 1,
        InvalidRefreshToken = 2,
        FailedLogin = 3, // Invalid username/password
        UnknownFailure = 4
    }
}
