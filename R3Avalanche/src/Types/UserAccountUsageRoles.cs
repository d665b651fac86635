/*
 * Keeps a static registry of named usage roles, each mapping to a fixed permission set, filled
 * once when the type is first used. Callers look up permissions by role name, list or test the
 * names, or map a permission set back to a name; a set that matches no registered role is reported
 * as "Custom". Lookups by name use the dictionary's default comparer, so role names are
 * case-sensitive.
 */
using System.Collections.Generic;
using System.Linq;

namespace R3.Avalanche.Types
{
    public class UserAccountUsageRoles
    {
        private static readonly Dictionary<string, UserAccountUsageRole> knownRoles = new Dictionary<string, UserAccountUsageRole>();
        /// <summary>
        /// The static constructor reads this when the type initialises, so the role it registers
        /// keeps the value held at that point.
        /// </summary>
        public static string USAGE_ROLE_NAME_DEFAULT = "Participant Only";
        public static string USAGE_ROLE_NAME_CUSTOM = "Custom";
        public List<UserAccountUsageRole> KnownUsageRoles;

        /// <summary>
        /// Registers four roles; registerRole overwrites by name, so registering the same name
        /// twice would keep only the later set.
        /// </summary>
        static UserAccountUsageRoles()
        {
            registerRole("Administrator", UserPermissions.FullPermissions);
            registerRole("Training Manager", new UserPermissions ( 
                                                    UserPermission.AssessSessions,
                                                    UserPermission.DebriefAnyUserSessions,
                                                    UserPermission.DebriefOwnSessions,
                                                    UserPermission.DeleteSessions,
                                                    UserPermission.DesignScenarios,
                                                    UserPermission.FacilitateGroupSessions,
                                                    UserPermission.GenerateReports,
                                                    UserPermission.JoinGroupSessions,
                                                    UserPermission.PlaySoloScenarios));
            registerRole("Scenario Designer", new UserPermissions ( 
                                                        UserPermission.AssessSessions,
                                                        UserPermission.DebriefAnyUserSessions,
                                                        UserPermission.DebriefOwnSessions,
                                                        UserPermission.DesignScenarios,
                                                        UserPermission.FacilitateGroupSessions,
                                                        UserPermission.JoinGroupSessions,
                                                        UserPermission.PlaySoloScenarios));
            registerRole(USAGE_ROLE_NAME_DEFAULT, new UserPermissions(
                                                        UserPermission.DebriefOwnSessions, 
                                                        UserPermission.FacilitateGroupSessions,
                                                        UserPermission.JoinGroupSessions,
                                                        UserPermission.PlaySoloScenarios));
        }

        /// <summary>
        /// Dictionary.ContainsKey throws ArgumentNullException for a null name.
        /// </summary>
        public static bool IsKnownRoleName(string roleName)
        {
            return knownRoles.ContainsKey(roleName);
        }

        public static IEnumerable<string> KnownRoleNames
        {
            // ToList takes a snapshot, so the caller gets a separate list of names rather than a
            // live view of the registry.
            get { return knownRoles.Keys.ToList(); }
        }

        public static UserPermissions GetUserPermissionsForUsageRole(string roleName)
        {
            if (knownRoles.ContainsKey(roleName))
            {
                return knownRoles[roleName].Permissions;
            }
            // An unknown name gets an empty set with no bits allowed rather than an error.
            return new UserPermissions();
        }

        public static string GetRoleNameFromPermissions(UserPermissions permissions)
        {
            // Permissions compare by value, so only an exact match counts: the Scenario Designer
            // set plus GenerateReports matches no role and falls through to Custom.
            foreach (var role in knownRoles.Values)
            {
                if (role.Permissions.Equals(permissions))
                {
                    return role.Name;
                }
            }
            return USAGE_ROLE_NAME_CUSTOM;
        }

        private static void registerRole(string roleName, UserPermissions rolePermissions)
        {
            knownRoles[roleName] = new UserAccountUsageRole(roleName, rolePermissions);
        }
    }
}
