/*
 * Holds a lightweight copy of a user's identifying and contact fields, built either from the
 * values directly or from a UserDetails record.
 */
using System;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UserSummary
    {
        public string UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Username { get; set; }


        public UserSummary(string userId, string firstName, string lastName, string emailAddress, string phoneNumber, string username)
        {
            UserId = userId;
            FirstName = firstName;
            LastName = lastName;
            EmailAddress = emailAddress;
            PhoneNumber = phoneNumber;
            Username = username;
        }

        /// <summary>
        /// Copies the values at construction, so later edits to the record are not reflected here;
        /// a null record throws NullReferenceException.
        /// </summary>
        public UserSummary(UserDetails user)
        {
            UserId = user.UserId;
            FirstName = user.FirstName;
            LastName = user.LastName;
            EmailAddress = user.EmailAddress;
            PhoneNumber = user.PhoneNumber;
            Username = user.Username;
        }

        public string FullName
        {
            // Uses the same format as UserDetails.FullName, so a null part renders as empty.
            get { return string.Format("{0} {1}", FirstName, LastName); }
        }
    }

}
