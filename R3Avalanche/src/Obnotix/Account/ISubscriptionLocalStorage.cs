/*
 * Contract for the stored last-known authentication and account details, plus four integer
 * offline-access values, one for each subscription stage.
 */
namespace Obnotix.Account
{
    public interface ISubscriptionLocalStorage
    {
        AuthenticationDetails LastKnownAuthentication { get; set; }
        SubscriptionAccountDetails LastKnownAccountDetails { get; set; }

        int OfflineAccessWithoutSignIn { get; set; }
        int OfflineAccessWithinPaidPeriod { get; set; }
        int OfflineAccessWithinGracePeriod { get; set; }
        int OfflineAccessAfterGracePeriod { get; set; }
    }
}
