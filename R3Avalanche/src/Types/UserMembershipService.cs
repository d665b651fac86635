/*
 * Combines the local user store, which holds the user records, with an account provider that
 * checks credentials, supplies external account details and handles invitations and removals.
 * Without a provider, it falls back to the built-in one over the same store. Records read from the
 * store are refreshed with the provider's details before they are returned, and new users are
 * invited through the provider before they are stored locally. The login "admin" bypasses the
 * provider entirely, both for password checks and for external lookups. The server's profile id
 * goes with each invitation and expulsion.
 */
using R3.Avalanche.Utils;
using System;
using System.Linq;

namespace R3.Avalanche.Types
{
    public class UserMembershipService : IUserMembershipService
    {
        private RuntimeConfiguration runtimeConfiguration;
        private IUserStore localUserStore;
        private IUserAccountProviderService userAccountProvider;
        /// <summary>
        /// Copied once from the provider in the constructor and stamped on users as they are added.
        /// </summary>
        public ProviderSourceTypes ProviderType { get; private set; }

        public UserMembershipService(RuntimeConfiguration runtimeConfiguration, IUserStore localUserStore, IUserAccountProviderService userAccountProvider)
        {
            this.runtimeConfiguration = runtimeConfiguration;
            this.localUserStore = localUserStore;
            this.userAccountProvider = userAccountProvider ?? new BuiltInUserAccountProvider(localUserStore);
            ProviderType = this.userAccountProvider.ProviderType;
        }

        public void TestAvailability()
        {
            localUserStore.TestAvailability();
        }

        private Guid serverId
        {
            get { return runtimeConfiguration.AvalancheProfile.ProfileConfig.UniqueId; }
        }

        public bool ValidateMembership(string username, VolatileEncryptedString password, out UserDetails userDetails)
        {
            // The admin account is checked only against the password in the local store, never
            // through the provider.
            if (username == "admin")
            {
                var loginedUserDetails = localUserStore.GetUserDetails("admin");
                if (Equals(loginedUserDetails.EncryptedPassword, password))
                {
                    userDetails = loginedUserDetails;
                    return true;
                }
                userDetails = null;
                return false;
            }

            // Success needs both a provider match and a local record for the returned account,
            // which is then updated with the provider's details; with the built-in provider, this
            // means comparing the stored encrypted password for the username.
            var externalAccountInfo = userAccountProvider.ValidateMembership(username, password);
            if (externalAccountInfo != null)
            {
                userDetails = localUserStore.GetUserDetailsByAccountInfo(externalAccountInfo);
                if (userDetails != null)
                {
                    UserUtils.UpdateUserDetailsWithExternalInfo(userDetails, externalAccountInfo);
                    return true;
                }
            }
            userDetails = null;
            return false;
        }


        public UserDetails GetUserDetails(string login)
        {
            var userDetails = localUserStore.GetUserDetails(login);
            populateUserDetailsWithExternalInfo(userDetails);
            return userDetails;
        }

        public bool IsUserDisabled(string login)
        {
            return localUserStore.GetUserDetails(login).IsDisabled;
        }

        public UserDetails[] GetUserList()
        {
            var localUserList = localUserStore.GetUserList();
            // Only users sourced from the current provider are looked up, all in one call: if two
            // of five local users came from it, the request carries two ids.
            var externalUserList = localUserList.Filter(user => user.ProviderSourceType != ProviderSourceTypes.Undefined && user.ProviderSourceType == userAccountProvider.ProviderType);
            if (externalUserList.Count > 0)
            {
                var accountIds = externalUserList.ConvertAll(user => user.ProviderSourceId).ToArray();
                var accountInfoSet = userAccountProvider.GetAccountInfoByAccountId(accountIds);
                foreach (var pair in accountInfoSet)
                {
                    // Matches the returned entries back by ProviderSourceId, which reads as ""
                    // when unset; users the provider omits stay unchanged.
                    var userDetails = externalUserList.FirstOrDefault(user => user.ProviderSourceId == pair.Key);
                    if (userDetails != null)
                    {
                        UserUtils.UpdateUserDetailsWithExternalInfo(userDetails, pair.Value);
                    }
                }
            }
            return localUserList;
        }

        public void AddNewUser(UserDetails newUserDetails)
        {
            // Order matters: the default password and the provider type are set before conversion
            // so the invitation sees them, and the local add comes after Invite, so a failing
            // invitation stores nothing.
            validateUserDetails(newUserDetails);
            newUserDetails.ProviderSourceType = ProviderType;

            var newAccountInfo = UserUtils.ConvertUserDetailsToAccountInfo(newUserDetails);
            newAccountInfo = userAccountProvider.Invite(newAccountInfo, serverId);
            UserUtils.UpdateUserDetailsWithExternalInfo(newUserDetails, newAccountInfo);
            localUserStore.AddNewUser(newUserDetails);
        }

        public bool CanAddNewUser(UserDetails newUserDetails)
        {
            // Changes the argument just as AddNewUser does. Returns false when the provider
            // refuses the invitation or reports an existing account that is already linked to a
            // local user.
            validateUserDetails(newUserDetails);
            newUserDetails.ProviderSourceType = ProviderType;

            var newAccountInfo = UserUtils.ConvertUserDetailsToAccountInfo(newUserDetails);
            UserAccountInformation existingAccountInfo;
            if (!userAccountProvider.CanInvite(newAccountInfo, out existingAccountInfo))
                return false;

            if (existingAccountInfo != null)
            {
                var existingUserDetails = localUserStore.GetUserDetailsByAccountInfo(existingAccountInfo);
                if (existingUserDetails != null)
                    return false;
            }
            return true;
        }

        public void UpdateUserDetails(UserDetails userDetails)
        {
            validateUserDetails(userDetails);
            localUserStore.UpdateUserDetails(userDetails);
        }

        private void validateUserDetails(UserDetails userDetails)
        {
            // The only check made here: a missing password becomes an encrypted empty string, so
            // users passing through carry a password object.
            userDetails.EncryptedPassword = userDetails.EncryptedPassword ?? VolatileEncryptedString.CreateEncryptedString("");
        }

        public void DeleteUser(string userToRemove)
        {
            var userDetails = localUserStore.GetUserDetails(userToRemove);
            // Provider errors while expelling are logged and swallowed, so the local record is
            // still deleted.
            try
            {
                var userAccountInfo = getUserAccountInfo(userDetails);
                if (userAccountInfo != null)
                {
                    userAccountProvider.Expel(userAccountInfo, serverId);
                }
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
            localUserStore.DeleteUser(userToRemove);
        }

        public bool CanUserBeDeleted(string userToRemove)
        {
            return localUserStore.CanUserBeDeleted(userToRemove);
        }

        public void UpdateUserDeletability(string userToDelete, bool deletable)
        {
            localUserStore.UpdateUserDeletability(userToDelete, deletable);
        }

        private void populateUserDetailsWithExternalInfo(UserDetails userDetails)
        {
            var accountInfo = getUserAccountInfo(userDetails);
            if (accountInfo != null)
            {
                UserUtils.UpdateUserDetailsWithExternalInfo(userDetails, accountInfo);
            }
        }

        /// <summary>
        /// Returns null for admin, for users sourced from another provider type, and when the
        /// provider has no entry for the id; the built-in provider's lookup is always empty, so
        /// with that provider this always returns null.
        /// </summary>
        private UserAccountInformation getUserAccountInfo(UserDetails userDetails)
        {
            if (userDetails.UserId == "admin")
                return null;

            if (userDetails.ProviderSourceType != userAccountProvider.ProviderType)
                return null;

            var accountInfoSet = userAccountProvider.GetAccountInfoByAccountId(new [] { userDetails.ProviderSourceId });
            if (accountInfoSet.ContainsKey(userDetails.ProviderSourceId))
                return accountInfoSet[userDetails.ProviderSourceId];
            
            return null;
        }
        
    }

}
