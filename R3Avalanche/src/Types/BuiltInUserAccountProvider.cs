/*
 * Supplies account-provider behaviour backed entirely by the local user store, with no outside
 * directory. Lookups by account id always yield an empty dictionary, Invite hands back its input,
 * Expel does nothing and a company id serves as its own name, so callers that merge external info
 * find nothing to merge. Only the login check and the invite check consult the store, both through
 * user details matched on account information.
 */
using System;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{

    internal class BuiltInUserAccountProvider : IUserAccountProviderService
    {
        private IUserStore userStore;
        public BuiltInUserAccountProvider(IUserStore userStore)
        {
            this.userStore = userStore;
        }
        
        public ProviderSourceTypes ProviderType
        {
            get { return ProviderSourceTypes.BuiltIn; }
        }

        public void TestAvailability()
        {
            userStore.TestAvailability();
        }

        public Dictionary<string, UserAccountInformation> GetAccountInfoByAccountId(string[] accountIds)
        {
            return new Dictionary<string, UserAccountInformation>();
        }

        public UserAccountInformation Invite(UserAccountInformation accountInfo, Guid serverId)
        {
            return accountInfo;
        }

        /// <summary>
        /// Reports the store's record for the same account through existingAccountInfo, but the
        /// yes/no answer rests only on whether the username is already taken: an unused "ann"
        /// yields true.
        /// </summary>
        public bool CanInvite(UserAccountInformation accountInfo, out UserAccountInformation existingAccountInfo)
        {
            var existingUserDetails = userStore.GetUserDetailsByAccountInfo(accountInfo);
            existingAccountInfo = UserUtils.ConvertUserDetailsToAccountInfo(existingUserDetails);
            return !userStore.CheckUsernameExists(accountInfo.UserName);
        }

        public void Expel(UserAccountInformation accountInfo, Guid serverId)
        {
        }

        public string GetCompanyName(string companyId)
        {
            return companyId;

        }

        public UserAccountInformation ValidateMembership(string username, VolatileEncryptedString password)
        {
            var loginedUserDetails = getUserDetailsByUsername(username);
            // object.Equals returns true for two nulls or the same reference and otherwise defers
            // to the stored value's own Equals; an unknown user yields null rather than an
            // exception.
            if (loginedUserDetails != null && Equals(loginedUserDetails.EncryptedPassword, password))
            {
               return UserUtils.ConvertUserDetailsToAccountInfo(loginedUserDetails);
            }
            return null;
        }

        /// <summary>
        /// Builds a query with only the built-in account type and the username set, so the match
        /// depends on how the store reads those two fields.
        /// </summary>
        private UserDetails getUserDetailsByUsername(string username)
        {
            var userAccountInformation = new UserAccountInformation
            {
                AccountType = ProviderSourceTypes.BuiltIn,
                UserName = username
            };
            return userStore.GetUserDetailsByAccountInfo(userAccountInformation);
        }
    }

}
