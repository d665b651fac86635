/*
 * Decides whether the software may run when the subscription cannot be confirmed online. It picks
 * one of four stages from the last known account details and the current UTC time, and each stage
 * has its own use counter stored in ISubscriptionLocalStorage. A request at or over the stage's
 * limit is refused with a reason. Otherwise the counter goes up by one and a warning with the
 * remaining uses is returned. A successful online check hands in fresh details and zeroes all four
 * counters, so the offline allowances start again after every online confirmation.
 */
using Obnotix.Account;
using System;

namespace R3.Avalanche.Account
{
    public class SubscriptionGracePeriodRules : ISubscriptionGracePeriodRules
    {
        private readonly ISubscriptionLocalStorage _subscriptionLocalStorage;
        /// <summary>
        /// These are the details used to choose the stage. They are read from storage once, in the
        /// constructor, and are replaced only by NotifySuccessfulSubscriptionAccess, so details
        /// written to storage later by other code are not seen here.
        /// </summary>
        private SubscriptionAccountDetails _lastKnownDetails;

        /// <summary>
        /// These are the per-stage limits on offline starts, and a counter is refused once it
        /// reaches its limit. With a limit of 0, any stored count of zero or more is refused. In
        /// the paid stage, int.MaxValue is treated as unlimited. They are mutable internal statics,
        /// so a change applies to every instance.
        /// </summary>
        internal static int MaxOfflineAccessWithoutSignIn = 0;
        internal static int MaxOfflineAccessWithinPaidPeriod = int.MaxValue;
        internal static int MaxOfflineAccessWithinGracePeriod = 10;
        internal static int MaxOfflineAccessAfterGracePeriod = 3;

        public SubscriptionGracePeriodRules(ISubscriptionLocalStorage subscriptionLocalStorage)
        {
            _subscriptionLocalStorage = subscriptionLocalStorage;
            _lastKnownDetails = subscriptionLocalStorage.LastKnownAccountDetails;
        }

        public void NotifySuccessfulSubscriptionAccess(SubscriptionAccountDetails accountDetails)
        {
            // The counters are zeroed before the new details are taken, so every stage gets its
            // full allowance again.
            resetCounters();
            _lastKnownDetails = accountDetails;
        }

        public bool RequestOfflineSoftwareAccess(out string reasonWhyNot, out string accessWarning, out int remainingUses)
        {
            reasonWhyNot = null;
            accessWarning = null;
            remainingUses = 0;

            if (_lastKnownDetails == null)
            {
                if (_subscriptionLocalStorage.OfflineAccessWithoutSignIn >= MaxOfflineAccessWithoutSignIn)
                {
                    reasonWhyNot = "To access the software, please sign in with a valid subscription";
                    return false;
                }
                _subscriptionLocalStorage.OfflineAccessWithoutSignIn++;
                // The remaining uses are counted after the increment. For example, with a limit of
                // 3 and a stored count of 2, the count becomes 3 and remainingUses is 0, which
                // selects the final-time message.
                remainingUses = MaxOfflineAccessWithoutSignIn - _subscriptionLocalStorage.OfflineAccessWithoutSignIn;
                accessWarning = accessWarning = remainingUses > 0
                    ? string.Format("You can access the software {0} more time(s) without signing in. Please sign in to an active subscription for continued access to the software", remainingUses)
                    : "This is the final time you can access the software without signing in. Please sign in to an active subscription for continued access to the software";
                return true;
            }

            // still has paid access
            if (DateTime.UtcNow <= _lastKnownDetails.ExpiresAt)
            {
                // The test on ExpiresAt is inclusive, so at exactly the expiry time the paid stage
                // still applies.
                if (_subscriptionLocalStorage.OfflineAccessWithinPaidPeriod >= MaxOfflineAccessWithinPaidPeriod)
                {
                    reasonWhyNot = string.Format("Your subscription is out of date and needs to be refreshed online. Please connect to the internet for continued access your account.");
                    return false;
                }
                _subscriptionLocalStorage.OfflineAccessWithinPaidPeriod++;
                // int.MaxValue marks the paid stage as unlimited. In that case no warning is set
                // and remainingUses reports int.MaxValue instead of a subtraction.
                if (MaxOfflineAccessWithinPaidPeriod != int.MaxValue)
                {
                    remainingUses = MaxOfflineAccessWithinPaidPeriod - _subscriptionLocalStorage.OfflineAccessWithinPaidPeriod;
                    accessWarning = remainingUses > 0
                        ? string.Format("You can access the software {0} more time(s) without online access to your subscription. Please connect to the internet periodically for continued access your account.", remainingUses)
                        : "This is the last time you can access the software offline without refreshing your subscription details. Please connect to the internet periodically for continued access your account.";
                }
                else
                {
                    remainingUses = int.MaxValue;
                }
                
                return true;
            }

            // within the grace period after expiry
            if (DateTime.UtcNow <= _lastKnownDetails.ExpiresAt + TimeSpan.FromDays(31))
            {
                // The grace stage covers up to 31 days after ExpiresAt, inclusive, and allows 10
                // offline starts by default. Its counter is separate from the paid-stage counter.
                if (_subscriptionLocalStorage.OfflineAccessWithinGracePeriod >= MaxOfflineAccessWithinGracePeriod)
                {
                    reasonWhyNot = string.Format("Your subscription is out of date and needs to be refreshed online. Please connect to the internet for continued access to the software.");
                    return false;
                }
                _subscriptionLocalStorage.OfflineAccessWithinGracePeriod++;
                remainingUses = MaxOfflineAccessWithinGracePeriod - _subscriptionLocalStorage.OfflineAccessWithinGracePeriod;
                accessWarning = remainingUses > 0
                    ? string.Format("Your subscription is out of date and needs to be refreshed online. You can access the software {0} more time(s) without connecting to the internet. Please connect to the internet periodically for continued access your account.", remainingUses)
                    : "Your subscription is out of date and needs to be refreshed online. Please connect to the internet for continued access to the software.";
                return true;
            }

            // After the grace window the last stage applies, with its own smaller allowance of 3
            // by default. Its count survives restarts because it lives in storage.
            if (_subscriptionLocalStorage.OfflineAccessAfterGracePeriod >= MaxOfflineAccessAfterGracePeriod)
            {
                reasonWhyNot = string.Format("Your subscription is out of date and needs to be refreshed online. Please connect to the internet for continued access to the software.");
                return false;
            }
            _subscriptionLocalStorage.OfflineAccessAfterGracePeriod++;
            remainingUses = MaxOfflineAccessAfterGracePeriod - _subscriptionLocalStorage.OfflineAccessAfterGracePeriod;
            accessWarning = remainingUses > 0
                ? string.Format("You can access the software {0} more times without connecting to the internet. Please connect to the internet periodically to keep your subscription details current.", remainingUses)
                : "Your subscription is out of date and needs to be refreshed online. Please connect to the internet for continued access to the software.";
            return true;
        }

        /// <summary>
        /// Each assignment goes through a storage setter. With SubscriptionLocalStorage, every
        /// setter rewrites the cache file, so one reset writes it four times.
        /// </summary>
        private void resetCounters()
        {
            _subscriptionLocalStorage.OfflineAccessWithoutSignIn = 0;
            _subscriptionLocalStorage.OfflineAccessWithinPaidPeriod = 0;
            _subscriptionLocalStorage.OfflineAccessWithinGracePeriod = 0;
            _subscriptionLocalStorage.OfflineAccessAfterGracePeriod = 0;
        }
    }
}
