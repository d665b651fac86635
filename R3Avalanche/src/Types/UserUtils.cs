using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autofac;
using Obnotix.Account;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A variety of static little utility functions (which seem to accumulate)
    /// for building a nice (text based) string representation of a list of users,
    /// looking up user display names and checking e-mail addresses.
    /// </summary>
    public class UserUtils
    {
        /// <summary>
        /// Provides a default user detail lookup source, so that it does not have
        /// to be passed through many routines.
        /// If any routine explicitly specifies a source for the details, then
        /// it shall be chosen instead of the default.  
        /// </summary>
        public static IUserDetailsSource DefaultUserDetailsLookup { get; set; }

        /// <summary>
        /// Creates a user names list text presentation ala "A, B, and C",
        /// to be used in presenting a connected users list.  
        /// </summary>
        public static string BuildConnectedUsersList(ConnectedUsersInfo usersInfo)
        {
            // A null or empty list yields the placeholder "(nobody)" rather than an empty string.
            if (usersInfo == null || usersInfo.Count == 0)
                return "(nobody)";

            ConnectedUserInfo[] users = usersInfo.GetUsers();
            string user_list = users[0].Login;
            // Examples: one user gives "A"; two give "A, and B"; three give "A, B, and C". The
            // comma before "and" is always written.
            for (int count = users.Length, i = 1; i < count; i++)
                user_list += string.Format(", {0}{1}", i < count - 1 ? "" : "and ", users[i].Login);

            return user_list;
        }

        /// <summary>
        /// Creates a user names list text presentation ala "A, B, and C",
        /// to be used in presenting user lists in dialogs/etc.
        /// </summary>
        public static string BuildPrettyNameList(string[] name_list)
        {
            // The placeholder rule and the ", and " joining are the same as in
            // BuildConnectedUsersList.
            if (name_list == null || name_list.Length == 0)
                return "(nobody)";

            string user_list = name_list[0];
            for (int count = name_list.Length, i = 1; i < count; i++)
                user_list += string.Format(", {0}{1}", i < count - 1 ? "" : "and ", name_list[i]);

            return user_list;
        }

        /// <summary>
        /// Creates a user names list text presentation ala "A, B, and C",
        /// to be used in presenting user lists in dialogs/etc.
        /// </summary>
        public static string BuildPrettyNameList(List<string> name_list)
        {
            // name_list must not be null, because Count is read before the array overload's null
            // check can apply.
            string[] names = new string[name_list.Count];
            name_list.CopyTo(names, 0);
            return BuildPrettyNameList(names);
        }

		/// <summary>
		/// Retrieves the user display name, which makes use of the user proper name,
		/// if one is defined.  Otherwise, returns the username itself.
		/// </summary>
		public static string GetUserDisplayName(string login)
		{
            return GetUserDisplayName(login, null);
		}

        /// <summary>
        /// Retrieves the user display name, which makes use of the user proper name,
        /// if one is defined.  Otherwise, returns the username itself.
        /// </summary>
        public static string GetUserDisplayName(string login, IUserDetailsSource user_details_lookup)
        {
            // The "admin" login is special. If a subscription manager resolves from the lifetime
            // scope and has a non-blank DisplayName, that name is returned and no details lookup
            // is made.
            if (Utilities.LifetimeScope != null && login == "admin"){
                object sub_manager_obj;
                if (Utilities.LifetimeScope.TryResolve(typeof(ISubscriptionManager), out sub_manager_obj)){
                    string displayName = ((ISubscriptionManager)sub_manager_obj).DisplayName;
                    if (!string.IsNullOrWhiteSpace(displayName)){
                        return displayName;
                    }
                }
            }
            
            // An explicit lookup wins over the default. With neither, the login is returned
            // unchanged.
            if (user_details_lookup == null)
                user_details_lookup = DefaultUserDetailsLookup;

			if (user_details_lookup == null)
				return login;

			UserDetails user_details = user_details_lookup.GetUserDetails(login);
			if (user_details != null)
				return user_details.FullName;
			return login;
		}

        /// <summary>
        /// Certain logic is easier executed with the extended user_account_information available, so
        /// the UserDetails must be transformed into one.  
        /// </summary>
        public static UserAccountInformation ConvertUserDetailsToAccountInfo(UserDetails user_details)
        {
            if (user_details == null)
                return null;
            return new UserAccountInformation(
                user_details.ProviderSourceId,
                user_details.ProviderSourceType,
                user_details.Username,
                user_details.FirstName,
                user_details.LastName,
                user_details.EmailAddress,
                user_details.PhoneNumber);
        }

        /// <summary>
        /// This method can be used to update a user details account with the information
        /// retrieved from an external source, such as an Obnotix case.  I don't like this, 
        /// as changing information of one account to the details of this user is troubling,
        /// but it is the way things work given the current implementation ...  Ugh.
        /// </summary>
		public static void UpdateUserDetailsWithExternalInfo(UserDetails userDetails, UserAccountInformation account_info)
		{
			// This overwrites the account identity, including the provider source id and type, so
			// the details now describe the external account. PhoneNumber is left as it was.
			userDetails.Username = account_info.UserName;
			userDetails.FirstName = account_info.FirstName;
			userDetails.LastName = account_info.LastName;
			userDetails.EmailAddress = account_info.Email;
			userDetails.ProviderSourceType = account_info.AccountType;
			userDetails.ProviderSourceId = account_info.AccountId;
			userDetails.CloudAccountStatus = account_info.Status;
		}

        /// <summary>
        /// Any failure gives false rather than an exception: null or empty input, a regex timeout,
        /// or an error from IdnMapping for a bad domain, caught by the outer catch.
        /// </summary>
        public static bool IsValidEmail(string strIn)
        {
            try
            {
                if (string.IsNullOrEmpty(strIn))
                    return false;

                // Normalize the domain part to its ASCII form.
                try
                {
                    // The split is at the first "@". Everything after it is converted to its ASCII
                    // (punycode) form so the ASCII-only domain pattern below can accept
                    // internationalized domains.
                    strIn = Regex.Replace(strIn, @"(@)(.+)$", domainMapper,
                                          RegexOptions.None, TimeSpan.FromMilliseconds(200));
                }
                catch (RegexMatchTimeoutException)
                {
                    return false;
                }

                // Return true if strIn is in valid e-mail format.
                try
                {
                    // The local part is either a quoted string, or starts and ends with a letter
                    // or digit with no ".." inside. The domain is either a bracketed dotted-quad
                    // literal, or dot-separated labels ending in a 2 to 17 character top-level
                    // part. Case is ignored.
                    return (Regex.IsMatch(strIn,
                                          @"^(?(" + '"' + @")(" + '"' + @"[^" + '"' +
                                          @"]+?" + '"' +
                                          @"@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                                          @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
                                          RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)));
                }
                catch (RegexMatchTimeoutException)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Group 1 is the "@" and group 2 is the domain. Only the domain is converted, and the "@"
        /// is put back in front.
        /// </summary>
        private static string domainMapper(Match match)
        {
            IdnMapping idn = new IdnMapping();
            string domainName = match.Groups[2].Value;
            domainName = idn.GetAscii(domainName);
            return match.Groups[1].Value + domainName;
        }
    }
}
