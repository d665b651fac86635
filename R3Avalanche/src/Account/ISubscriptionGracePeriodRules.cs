using Obnotix.Account;

namespace R3.Avalanche.Account
{
    /// <summary>
    /// Rules for letting the software run when the subscription cannot be confirmed online. Report
    /// each successful access through NotifySuccessfulSubscriptionAccess.
    /// RequestOfflineSoftwareAccess must assign all three out values on every return, whether
    /// access is granted or refused.
    /// </summary>
    public interface ISubscriptionGracePeriodRules
    {
        /// <summary>
        ///     Indication from master server that we have valid consecutive renewals and access to subscription has been
        ///     granted = notify subscription grace period rules.
        /// </summary>
        /// <param name="accountDetails"></param>
        void NotifySuccessfulSubscriptionAccess(SubscriptionAccountDetails accountDetails);

        /// <summary>
        ///     Subscription grace period rules are checked. Returning TRUE will allow software to run, FALSE will not allow
        ///     access to software.
        /// </summary>
        /// <param name="reasonWhyNot">Reason why grace period might preventy access to subscription.</param>
        /// <param name="accessWarning">The warning to report to the user why subscription access was granted.</param>
        /// <param name="remainingUses">The number of offline accesses remaining</param>
        bool RequestOfflineSoftwareAccess(out string reasonWhyNot, out string accessWarning,
            out int remainingUses);
    }
}
