/*
 * Holds the display name, feature map and expiry read from the account service reply.
 */
namespace Obnotix.Account {

    using System;
    using System.Collections.Generic;

    [Serializable]
    public class SubscriptionAccountDetails {

        public string DisplayName { get; set; }

        public Dictionary<string, string> AccountFeatures { get; set; }

        public DateTime ExpiresAt { get; set; }

    }
}
