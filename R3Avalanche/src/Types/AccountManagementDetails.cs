/*
 * Holds a cloud website URL and server alias; builds the upgrade link from both and treats
 * upgrades as supported whenever the URL is non-empty.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class AccountManagementDetails
    {
        private readonly string cloudWebsiteUrl;
        private readonly string serverAlias;

        public AccountManagementDetails(string cloudWebsiteUrl, string serverAlias)
        {
            this.cloudWebsiteUrl = cloudWebsiteUrl;
            this.serverAlias = serverAlias;
        }

        public string GetAccountUpgradeUri()
        {
            // Joins the parts verbatim: "base" and "s1" give "base/upgrade/s1".
            return string.Format("{0}/upgrade/{1}", cloudWebsiteUrl, serverAlias);
        }

        public bool IsAccountUpgradeSupported
        {
            get { return !string.IsNullOrEmpty(cloudWebsiteUrl); }
        }
    }
}
