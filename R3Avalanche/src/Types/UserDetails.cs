/*
 * Holds one user's account record: identity, encrypted password, contact details, default role,
 * permissions, flags and the provider that sourced the account. It is serialisable and cloneable,
 * derives a full name from the first and last names, and can test whether a free-text recipient
 * refers to the user through any of its identifying fields.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class UserDetails : ICloneable
    {
        string userId;
        VolatileEncryptedString encryptedPassword;
        string firstName;
        string lastName;
        string emailAddress;
        string phoneNumber;
        string defaultRole;
        UserPermissions permissions;
        string notes;
        bool deletable;
        bool isDisabled;
        private string username;
        private ProviderSourceTypes providerSourceType;
        private string providerSourceId;
        private UserAccountStatus cloudAccountStatus;

        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public VolatileEncryptedString EncryptedPassword
        {
            get { return encryptedPassword; }
            set { encryptedPassword = value; }
        }

        public string FirstName
        {
            get { return firstName; }
            set { firstName = value; }
        }

        public string LastName
        {
            get { return lastName; }
            set { lastName = value; }
        }

        /// <summary>
        /// string.Format renders a null part as empty, so first name "Ann" with no last name gives
        /// "Ann " with a trailing space; the result is never null.
        /// </summary>
        public string FullName
        {
            get { return string.Format("{0} {1}", firstName, lastName); }
        }

        public string EmailAddress
        {
            get { return emailAddress; }
            set { emailAddress = value; }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }

        public string DefaultRole
        {
            get { return defaultRole; }
            set { defaultRole = value; }
        }

        public UserPermissions Permissions
        {
            get { return permissions; }
            set { permissions = value; }
        }

        public string Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        public bool Deletable
        {
            get { return deletable; }
            set { deletable = value; }
        }

        public bool IsDisabled
        {
            get { return isDisabled; }
            set { isDisabled = value; }
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public ProviderSourceTypes ProviderSourceType
        {
            get { return providerSourceType; }
            set { providerSourceType = value; }
        }

        public string ProviderSourceId
        {
            // A missing id reads as "", so callers comparing ids never see null here.
            get { return providerSourceId ?? ""; }
            set { providerSourceId = value; }
        }
        public UserAccountStatus CloudAccountStatus
        {
            get { return cloudAccountStatus; }
            set { cloudAccountStatus = value; }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly: the clone shares the password object and the
        /// strings, while the permissions struct is copied by value.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            // For example, id "u1" with names "Ann" and "Lee" prints "u1 (Ann Lee)".
            return string.Format("{0} ({1} {2})", userId, firstName, lastName);
        }

        /// <summary>
        /// Compares ordinally and ignores case, checking each field in turn, so "lee" matches
        /// through the last name and "ann lee" through the full name; a null recipient matches any
        /// field that is null, such as a missing phone number.
        /// </summary>
        public bool IsMatch(string recipient)
        {
            return (string.Equals(recipient, userId, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, username, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, firstName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, lastName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, FullName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, emailAddress, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(recipient, phoneNumber, StringComparison.OrdinalIgnoreCase));
        }
    }
}
