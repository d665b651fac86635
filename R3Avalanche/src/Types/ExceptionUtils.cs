/*
 * Provides two exception helpers. One rewrites messages by swapping each [[login]] token for the
 * user's full name from an IUserDetailsSource; the other rethrows an exception with its first
 * stack trace kept.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace R3.Avalanche.Types
{
    public class ExceptionUtils
    {
        public static string ParseExceptionMessage(string message, IUserDetailsSource userDetailsLookup)
        {
            string parsedMessage = message;
            var loginRegex = new Regex(@"\[\[.+?\]\]");
            // Matches are found on the unchanged message, while Replace swaps every copy of a
            // token at once. Two "[[u1]]" tokens both become the full name on the first match, and
            // the second match changes nothing, though the lookup still runs twice.
            for (Match match = loginRegex.Match(message); match.Success; match = match.NextMatch())
            {
                string login = match.Value;
                UserDetails user = userDetailsLookup.GetUserDetails(login.Replace("[[", "").Replace("]]", ""));
                // A login the lookup can't resolve becomes "Unknown user".
                string substitution = (user != null) ? user.FullName : "Unknown user";
                parsedMessage = parsedMessage.Replace(login, substitution);
            }
            return parsedMessage;
        }

        public static void ThrowWithOriginalStackTrace(Exception exception)
        {
            // Capture the original stack trace and rethrow
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }
}
