/*
 * Models the parties a user can contact or search for. CommunicationContactBase holds the shared
 * fields, maps a ContactType to one of them and does text and phone-digit matching for search. It
 * compares contacts by a unique id built from a kind prefix plus the id. Robot, real-person,
 * user-specified and unknown contacts derive from it and add their own fields, matching or display
 * text. NobodyContact implements the interface directly as a placeholder that has only a display
 * name and throws on most other members, while ContactsChangedArgs carries a modification type and
 * the affected contact for change events.
 */
using System;
using System.Linq;
using R3.Avalanche.Types;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Client
{
    public class ContactsChangedArgs : EventArgs
    {
        ModificationType changeType;
        ICommunicationContact contact;
        public ContactsChangedArgs(ModificationType modificationType, ICommunicationContact contact)
        {
            this.changeType = modificationType;
            this.contact = contact;
        }
        public ModificationType ChangeType { get { return this.changeType; } }
        public ICommunicationContact Contact { get { return this.contact; } }
    }


    [Serializable]
    public abstract class CommunicationContactBase : ICommunicationContact
    {
        protected string id;
        protected string uniqueId;
        protected string userLogin;
        protected string displayName;
        protected string emailAddress;
        protected string phoneNumber;
        protected bool visible;

        protected CommunicationContactBase(string id, string uniqueId, string userLogin, string displayName, string emailAddress, string phoneNumber, bool visible)
        {
            this.id = id;
            this.uniqueId = uniqueId;
            // A null login is stored as an empty string, so UserLogin is not null. The other
            // string fields keep nulls.
            this.userLogin = userLogin == null ? "" : userLogin;
            this.displayName = displayName;
            this.emailAddress = emailAddress;
            this.phoneNumber = phoneNumber;
            this.visible = visible;
        }

        public string Id { get { return id; } }
        public string UniqueId { get { return uniqueId; } }
        public string UserLogin { get { return userLogin; } }
        public string DisplayName { get { return displayName; } }
        public string EmailAddress { get { return emailAddress; } }
        public string PhoneNumber { get { return phoneNumber; } }
        public bool Visible { get { return visible; } }
        public bool HasEmailAddress { get { return !string.IsNullOrEmpty(emailAddress); } }
        public bool HasPhoneNumber { get { return !string.IsNullOrEmpty(phoneNumber); } }

        /// <summary>
        /// Both id types resolve to Id, not to the address or number. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string Contact(ContactType type)
        {
            switch (type)
            {
                case ContactType.EmailAddressId:
                case ContactType.PhoneNumberId:
                    return Id;
                case ContactType.EmailAddress:
                    return EmailAddress;
                case ContactType.PhoneNumber:
                    return PhoneNumber;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Returns true for a case-insensitive substring hit in login, unique id, display name or
        /// email, or for a digit-only hit in the phone number. isExactMatch reports whether the
        /// whole search equals login, name or email, or whether its digits equal the phone's
        /// digits. Example: phone "12-34" gives digits "1234", so searching "x23" matches through
        /// the digits "23" but is not exact, while "1234" is exact. An empty search matches every
        /// contact through the combined text and is never exact; a null search throws.
        /// </summary>
        public virtual bool IsMatch(string contact_search_string, out bool isExactMatch)
        {
            string clean_numbers = new string(((PhoneNumber ?? "")).Where(c => char.IsDigit(c)).ToArray());
            string clean_search_string = new string(contact_search_string.Where(c => char.IsDigit(c)).ToArray());

            bool combinedMatch = string.Format("{0}|{1}|{2}|{3}", UserLogin, UniqueId, DisplayName, EmailAddress).ToLower().Contains(contact_search_string.ToLower());
            bool isLoginExact = ((contact_search_string.Length > 0) && ((UserLogin ?? "").ToLower() == contact_search_string.ToLower()));
            bool isNameExact = ((contact_search_string.Length > 0) && ((DisplayName ?? "").ToLower() == contact_search_string.ToLower()));
            bool isEmailExact = ((contact_search_string.Length > 0) && ((EmailAddress ?? "").ToLower() == contact_search_string.ToLower()));
            bool isPhoneMatch = (clean_search_string.Length > 0) && clean_numbers.Contains(clean_search_string);
            bool isPhoneExact = (clean_search_string.Length > 0) && (clean_numbers == clean_search_string);

            isExactMatch = isPhoneExact || isNameExact || isEmailExact || isLoginExact;
            return combinedMatch || isPhoneMatch;
        }

        public override string ToString()
        {
            return displayName;
        }

        /// <summary>
        /// Equality rests on uniqueId alone, so two instances with the same kind prefix and id are
        /// equal whatever their other fields hold. Two null uniqueIds also compare equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;

            CommunicationContactBase rhs = obj as CommunicationContactBase;
            if (rhs == null) return false;
            return Equals(this.uniqueId, rhs.uniqueId);
        }

        /// <summary>
        /// Consistent with Equals: the hash comes only from uniqueId, and is 0 when it is null.
        /// </summary>
        public override int GetHashCode()
        {
            if (uniqueId == null)
                return 0;
            return uniqueId.GetHashCode();
        }


    }

    [Serializable]
    public class RobotContact : CommunicationContactBase
    {
        private string robotRole;

        public RobotContact(RobotSummary summary) : this(summary, true)
        {
        }

        /// <summary>
        /// The unique id gets a "robot_" prefix, so a robot never equals a real person with the
        /// same id. The login is always empty.
        /// </summary>
        public RobotContact(RobotSummary summary, bool visible) : base(summary.Id, String.Concat("robot_", summary.Id), "", summary.Description, summary.EmailAddress, summary.PhoneNumber, visible)
        {
            this.robotRole = summary.RoleTitle;
        }

        public string RobotRole { get { return this.robotRole; } }

        /// <summary>
        /// Overwrites the fields in place and rebuilds the prefixed unique id from the new
        /// summary's Id. Since Equals and GetHashCode use that id, a changed Id changes both. The
        /// login is left as it is.
        /// </summary>
        public void UpdateFrom(RobotSummary newSummary, bool newVisible)
        {
            this.id = newSummary.Id;
            this.uniqueId = "robot_" + newSummary.Id;
            this.displayName = newSummary.Description;
            this.emailAddress = newSummary.EmailAddress;
            this.phoneNumber = newSummary.PhoneNumber;
            this.robotRole = newSummary.RoleTitle;
            this.visible = newVisible;
        }
        public override string ToString()
        {
            return string.IsNullOrEmpty(displayName) ? "Unnamed Robot" : displayName;
        }
    }    
    
    [Serializable]
    public class RealPersonContact : CommunicationContactBase
    {
        private string firstName;
        private string lastName;
        private string[] roles;
        private bool isNearby;
        private bool isConnected;

        /// <summary>
        /// The display name is the first and last name joined by a space. The stored id is userId,
        /// which Login returns, while the userLogin argument backs UserLogin.
        /// </summary>
        public RealPersonContact(string userId, string userLogin, string firstName, string lastName, string[] roles, string emailAddress, string phoneNumber, 
                                    bool isNearby, bool isConnected)
            : base(userId, String.Concat("realperson_", userId), userLogin, firstName + " " + lastName, emailAddress, phoneNumber, true)
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.roles = roles;
            this.isNearby = isNearby;
            this.isConnected = isConnected;
        }

        public string Login { get { return id; } }
        public string FirstName { get { return firstName; } }
        public string LastName { get { return lastName; } }
        public string[] Roles { get { return roles; } }
        // true if this subject is in the same physical location or at the same locality as the trainee.
        public bool IsNearby { get { return this.isNearby; } set { this.isNearby = value; } }
        public bool IsConnected { get { return this.isConnected; } set { this.isConnected = value; } }
        public string RolesToString { get { return Utilities.StringArrayToCommaSeparatedString(this.roles); } }

        /// <summary>
        /// Adds role matching to the base search: a role containing the search text counts as a
        /// match, and a role equal to it ignoring case marks the result exact. Example: with roles
        /// {"Pilot"}, the search "pil" matches but not exactly, while "PILOT" matches exactly.
        /// </summary>
        public override bool IsMatch(string contact_search_string, out bool isExactMatch)
        {
            bool combinedMatch = base.IsMatch(contact_search_string, out isExactMatch);

            bool partialRoleMatch = (this.roles != null) && this.roles.Any(r => r.ToLower().Contains(contact_search_string.ToLower()));
            bool completeRoleMatch = (this.roles != null) && this.roles.Any(r => string.Equals(r, contact_search_string, StringComparison.OrdinalIgnoreCase));

            if (completeRoleMatch)
                isExactMatch = true;

            return combinedMatch || partialRoleMatch;
        }

        /// <summary>
        /// Prints the names, then the phone and the email, each with its own label and only when
        /// non-empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RealPersonContact({0} {1}{2}{3}", 
                firstName, 
                lastName, 
                string.IsNullOrEmpty(phoneNumber) ? "" : string.Format(", M {0}", phoneNumber),
                string.IsNullOrEmpty(emailAddress) ? "" : string.Format(", E {0}", emailAddress));
        }
    }

    /// <summary>
    /// Only DisplayName, Visible, the two Has flags and IsMatch are usable; every other member
    /// throws NotImplementedException.
    /// </summary>
    [Serializable]
    public class NobodyContact : ICommunicationContact
    {
        private string displayName;
        private bool visible;

        public NobodyContact(string displayName)
        {
            this.displayName = displayName;
            this.visible = true;
        }

        public string Id { get { throw new NotImplementedException("this is a nobody!"); } }
        public string UniqueId { get { throw new NotImplementedException("this is a nobody!"); } }
        public string UserLogin { get { throw new NotImplementedException("this is a nobody!"); } }
        public string DisplayName{ get { return this.displayName; } }
        public string EmailAddress { get { throw new NotImplementedException("Shouldn't ever be sending an email to a nobody!"); } }
        public string PhoneNumber { get { throw new NotImplementedException("Shouldn't ever be calling or texting a nobody!"); } }
        public bool Visible { get { return this.visible; } }
        /// <summary>
        /// Both flags are false, so callers that check them before reading EmailAddress or
        /// PhoneNumber avoid the throwing getters.
        /// </summary>
        public bool HasEmailAddress { get { return false; } }
        public bool HasPhoneNumber { get { return false; } }
        public string Contact(ContactType contactType) { throw new NotImplementedException("Shouldn't ever be contacting a nobody!"); }

        /// <summary>
        /// Never matches, so a nobody does not show up in searches that use IsMatch.
        /// </summary>
        public bool IsMatch(string contact_search_string, out bool isExactMatch)
        {
            isExactMatch = false;
            return false;
        }
    }

    [Serializable]
    public partial class UserSpecifiedContact : CommunicationContactBase
    {
        /// <summary>
        /// The object initializer sets the proposed flag after the constructor has run.
        /// </summary>
        public static UserSpecifiedContact NewProposedContact(string name)
        {
            return new UserSpecifiedContact(name) { isProposedAddition = true };
        }

        /// <summary>
        /// The cast picks the overload whose third parameter is a string; that overload passes the
        /// name twice to the four-argument constructor.
        /// </summary>
        public UserSpecifiedContact(string name) : this(name, null, (string)null) { }
        public UserSpecifiedContact(string name, string emailAddress, string phoneNumber) : this(name, name, emailAddress, phoneNumber) { }

        bool isBlank;
        public bool IsBlank { get { return this.isBlank; } }

        private bool isProposedAddition;
        public bool IsProposedAddition { get { return this.isProposedAddition; } set { this.isProposedAddition = value; } }

    }

    [Serializable]
    public class UnknownContact : CommunicationContactBase
    {
        const string UNKNOWN_TITLE = "Unknown Caller";

        /// <summary>
        /// Id and unique id are both the same fixed title, so all UnknownContact instances are
        /// equal to each other and share one hash code. It starts hidden, and with empty email and
        /// phone it reports having neither.
        /// </summary>
        public UnknownContact() : base(UNKNOWN_TITLE, UNKNOWN_TITLE, "", "", "", "", false)
        {
        }

        public bool IsBlank { get { return true; } }
    }
}
