/*
 * Declares the local sign-in states and a manager contract that moves between them. Callers start
 * the manager, log in or out, follow the status and details events, and ask whether a login UI is
 * needed. The shown implementation passes true to the details event when the authorised scopes
 * change.
 */
using System;
using System.Security;

namespace Obnotix.Account
{
    public enum LocalAccountStatus
    {
        Initialising,

        FirstLogin,
        AttemptingLogin,
        AttemptingRefreshAuthentication,
        Authenticated,

        AuthenticationUnavailable,
        AuthenticationExpired,
        AuthenticationFailed,

        AttemptingLogout,
        LoggedOut
    }

    public interface ISubscriptionAuthenticationManager
    {
        event Action OnCurrentStatusChanged;
        event Action<bool> OnAuthenticationDetailsChanged;

        TimeSpan MinimumAuthenticationRefreshInterval { get; set; }

        LocalAccountStatus CurrentStatus { get; }

        AuthenticationDetails AuthenticationDetails { get; }

        string ForgotPasswordUrl { get; }

        void Start();
        void Stop();

        void Login(string userLogin, SecureString password);

        void Logout();

        bool ShouldShowLoginUI();

        void ResetToFirstLogin();
    }
}
