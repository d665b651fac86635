using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Contains all the information we know about a user.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UserAccountInformation 
    {
        #region properties
        /// <summary>
        /// The ID we would use to access them in the account system
        /// </summary>
        [DataMember]
        public string AccountId { get; set; }

        /// <summary>
        /// Is it an XML Or MSExchangehandler
        /// </summary>
        [DataMember]
        public ProviderSourceTypes AccountType { get; set; }

        /// <summary>
        /// The username we would log them in by
        /// </summary>
        [DataMember]
        public string UserName { get; set; }

        /// <summary>
        /// First, Last Name, etc.
        /// </summary>
        [DataMember]
        public string FirstName { get; set; }

        /// <summary>
        /// First, Last Name, etc.
        /// </summary>
        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// E-Mail
        /// </summary>
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// Cell Phone
        /// </summary>
        [DataMember]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// The status of a user's account, enabled, not confirmed, etc.
        /// </summary>
        [DataMember]
        public UserAccountStatus Status { get; set; }
        #endregion

        /// <summary>
        /// Used by serializers and object initializers.
        /// </summary>
        public UserAccountInformation()
        {
        }

        /// <summary>
        /// Status is not a parameter here. It keeps the default enum value unless it is set
        /// afterwards.
        /// </summary>
        public UserAccountInformation(
            string accountId,
            ProviderSourceTypes sourceTypes, 
            string userName,
            string firstName,
            string lastName,
            string email,
            string phoneNumber)
        {
            AccountId = accountId;
            AccountType = sourceTypes;
            UserName = userName;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            PhoneNumber = phoneNumber;
        }
    }
}
