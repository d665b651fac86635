/*
 * Contract for fetching subscription account details, plus an enum of account-lookup failure
 * kinds.
 */
namespace Obnotix.Account
{
    public interface ISubscriptionAccountClient
    {
        SubscriptionAccountDetails GetAccountDetails();
    }

    public enum SubscriptionAccountFailureType
    {
        AccountServiceUnreachable,
        AccountServiceUnexpectedResponse,
        AccountInvalid,
        UnknownFailure
    }
}
