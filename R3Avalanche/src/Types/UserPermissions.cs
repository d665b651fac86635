/*
 * Stores a set of user permissions as bit flags in one integer, with helpers to grant, revoke and
 * test flags, convert to and from a raw integer, and map each flag to and from a fixed display
 * label. As a struct with a single int field, it compares by value and is copied on assignment, so
 * a mutating call on a copy, such as one returned by a property, leaves the original unchanged.
 * The default value has no bits set and means no permissions.
 */
using R3.Avalanche.Utils;
using System;
using System.Linq;

namespace R3.Avalanche.Types
{
    [Serializable]
    public struct UserPermissions
    {
        /// <summary>
        /// Sets one bit per enum member: with ten members, (1 &lt;&lt; 10) - 1 = 1023, which is the
        /// low ten bits.
        /// </summary>
        public static UserPermissions FullPermissions = FromInteger((1 << Enum.GetValues(typeof(UserPermission)).Length) - 1);

        #region Internal fields

        const string DEBRIEF_ALL_SESSION = "Debrief All Sessions";
        const string FACILITATOR_GROUP_SESSION = "Facilitate Group Sessions";
        const string JOIN_GROUP_SESSIONS = "Join Group Sessions";
        const string PLAY_SOLO_SCENARIO = "Play Solo Scenarios";
        const string DESIGN_SCENARIO = "Design Scenarios";
        const string ASSESS_SESSIONS = "Assess Sessions";
        const string DEBRIEF_OWN_SESSIONS = "Debrief Own Sessions";
        const string ADMINISTER_USERS = "Administer Users";
        const string DELETE_SESSIONS = "Delete Sessions";
        const string GENERATE_REPORTS = "Generate Reports";

        int allowed;

        #endregion

        /// <summary>
        /// Starts from zero, then ORs in each given flag; calling it with no arguments gives an
        /// empty set.
        /// </summary>
        public UserPermissions(params UserPermission[] perms)
        {
            allowed = 0;
            Allow(perms);
        }

        /// <summary>
        /// Takes the raw bits as given, without checking them against the enum.
        /// </summary>
        public static UserPermissions FromInteger(int integerValue)
        {
            return new UserPermissions
            {
                allowed = integerValue
            };
        }

        public void Allow(UserPermission activity)
        {
            allowed = allowed | (int)activity;
        }

        public void Disallow(UserPermission activity)
        {
            // Clearing a flag that is not set leaves the value unchanged.
            allowed = allowed & ~(int)activity;
        }

        public void Allow(params UserPermission[] perms)
        {
            foreach (var p in perms)
            {
                allowed = allowed | (int)p;
            }
        }

        /// <summary>
        /// Lists, in enum order, every member that shares any bit with the set, joined by ", "; an
        /// empty set yields "".
        /// </summary>
        public override string ToString()
        {
            string retval = "";
            Array values = Enum.GetValues(typeof(UserPermission));

            foreach (UserPermission en in values)
            {
                if (((int)en & allowed) > 0)
                {
                    if (retval.Length > 0)
                    {
                        retval += ", ";
                    }
                    retval += en;
                }
            }

            return retval;
        }

        /// <summary>
        /// Checks if the given permission is allowed.
        /// </summary>
        /// <param name="userPermission"></param>
        /// <returns>Boolean to indicate if the permission is allowed.</returns>
        public bool IsAllowed(UserPermission userPermission)
        {
            // Requires every bit of the flag to be set, so a flag whose value is 0 always tests
            // true.
            return ((allowed & (int)userPermission) == (int)userPermission);
        }

        /// <summary>
        /// Checks if the given permissions are allowed.
        /// </summary>
        /// <param name="userPermissions"></param>
        /// <returns>false if anyone of the permission is not allowed </returns>
        public bool IsAllowed(UserPermission[] userPermissions)
        {
            // A null array gives false, while an empty array gives true because All holds for no
            // elements.
            return userPermissions != null && userPermissions.All(IsAllowed);
        }

        /// <summary>
        /// Checks if any permission has been granted.
        /// </summary>
        /// <returns>true is at least one permission has been granted.</returns>
        public bool HasAllowedActivities()
        {
            // Only a positive integer counts, so zero means nothing has been granted.
            return allowed > 0;
        }

        /// <summary>
        /// Gets or sets actual integer value of permissions field.
        /// </summary>
        public int AsInteger
        {
            get { return allowed; }
            set { allowed = value; }
        }

        /// <summary>
        /// These labels must stay identical to the ones StringToUserPermission accepts so that the
        /// two methods round-trip; any value outside the ten cases throws ArgumentException.
        /// </summary>
        public static string UserPermissionToString(UserPermission permission)
        {
            switch (permission)
            {
                case UserPermission.FacilitateGroupSessions:
                    return FACILITATOR_GROUP_SESSION;
                case UserPermission.JoinGroupSessions:
                    return JOIN_GROUP_SESSIONS;
                case UserPermission.PlaySoloScenarios:
                    return PLAY_SOLO_SCENARIO;
                case UserPermission.DesignScenarios:
                    return DESIGN_SCENARIO;
                case UserPermission.AssessSessions:
                    return ASSESS_SESSIONS;
                case UserPermission.DebriefOwnSessions:
                    return DEBRIEF_OWN_SESSIONS;
                case UserPermission.AdminUsers:
                    return ADMINISTER_USERS;
                case UserPermission.DeleteSessions:
                    return DELETE_SESSIONS;
                case UserPermission.GenerateReports:
                    return GENERATE_REPORTS;
                case UserPermission.DebriefAnyUserSessions:
                    return DEBRIEF_ALL_SESSION;
                default:
                    throw new ArgumentException("Unknown Permission");
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "play solo scenarios" throws ArgumentException
        /// just as an unknown label does.
        /// </summary>
        public static UserPermission StringToUserPermission(string text)
        {
            switch (text)
            {
                case FACILITATOR_GROUP_SESSION:
                    return UserPermission.FacilitateGroupSessions;
                case JOIN_GROUP_SESSIONS:
                    return UserPermission.JoinGroupSessions;
                case PLAY_SOLO_SCENARIO:
                    return UserPermission.PlaySoloScenarios;
                case DESIGN_SCENARIO:
                    return UserPermission.DesignScenarios;
                case ASSESS_SESSIONS:
                    return UserPermission.AssessSessions;
                case DEBRIEF_OWN_SESSIONS:
                    return UserPermission.DebriefOwnSessions;
                case ADMINISTER_USERS:
                    return UserPermission.AdminUsers;
                case DELETE_SESSIONS:
                    return UserPermission.DeleteSessions;
                case GENERATE_REPORTS:
                    return UserPermission.GenerateReports;
                case DEBRIEF_ALL_SESSION:
                    return UserPermission.DebriefAnyUserSessions;
                default:
                    throw new ArgumentException("Unknown Permission");
            }
        }
    }
}
