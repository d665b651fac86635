/*
 * Combines account information (name, feature map, expiry) with sign-in control and offline-access
 * state behind one contract. The account side and the authentication side each raise their own
 * change event. CanLogin and CanLogout let a caller test whether each action is allowed. The
 * offline members report whether access is granted, how many uses remain, and any warning or
 * failure text.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace Obnotix.Account
{
    public interface ISubscriptionManager
    {
        event Action OnSubscriptionAccountDetailsChanged;
        string DisplayName { get; }
        Dictionary<string, string> AccountFeatures { get; }
        DateTime SubscriptionExpiry { get; }


        event Action OnAuthenticationStatusChanged;
        void Start();
        void Login(string userLogin, SecureString password);
        void Logout();
        bool CanLogin();
        bool CanLogout();

        LocalAccountStatus AuthenticationStatus { get; }
        SubscriptionAccountDetails OfflineAccountDetails { get; }
        string ForgotPasswordUrl { get; }
        bool ShouldShowLoginUI();
        string OfflineAccessWarning { get; }
        string OfflineAccessFailureReason { get; }
        int OfflineAccessRemainingUses { get; }
        bool IsOfflineAccessGranted { get; }
    }
}
