using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;

using System.Security.Permissions;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds and looks up a collection of one or more RoleSummary objects.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    public class RoleCollection : AwareList<RoleSummary>, IRoleList
    {
        public RoleCollection()
        {
        }

        protected RoleCollection(SerializationInfo original_info, StreamingContext context)
            : base(original_info, context)
        {
        }
        /// <summary>
        /// A null source gives an empty collection.
        /// </summary>
        public RoleCollection(IEnumerable<RoleSummary> reference)
        {
            if (reference != null)
                foreach (var role in reference)
                    Add(role);
        }

        public bool ContainsRole(string roleTitle)
        {
            foreach (RoleSummary role in this)
            {
                if (role.Title == roleTitle) return true;
            }
            return false;
        }

        //
        // Return an array of strings, each with the name of a role
        //
        public string[] GetRoleTitles()
        {
            string[] roles = new string[Count];
            for (int i = 0; i < Count; i++)
                roles[i] = this[i].Title;
            return roles;
        }

        //
        // return details about a role identified by a string containing it's name.
        // returns null if no role is found.
        //
        public RoleSummary GetRoleByTitle(string roleTitle)
        {
            foreach (RoleSummary role in this)
                if (role.Title == roleTitle)
                    return role;
            return null;
        }

        /// <summary>
        /// Get role with the provided GUID.  
        /// Returns null if the GUID is empty or no role can be found.
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public RoleSummary GetRoleByGuid(Guid roleId)
        {
            // Guid.Empty marks "no parent" in ParentRoleId, so it never identifies a role.
            if (roleId == Guid.Empty)
                return null;
            foreach (RoleSummary role in this)
                if (role.Guid == roleId)
                    return role;
            return null;
        }

        /// <summary>
        /// Get a collection of roles whose parent is the Provided ID.
        /// </summary>
        /// <param name="parentRoleId">Parent whose children we want to get.</param>
        /// <returns>A sorted collection of RoleSummary objects.</returns>
        public IEnumerable<RoleSummary> GetChildRoles(Guid parentRoleId)
        {
            // Each sort key scans the whole collection several times, so cost grows faster than
            // the number of roles.
            return this.Where(r => r.ParentRoleId == parentRoleId).OrderBy(r => GetRoleDisplayText(r.Guid)).ToList();
        }

        /// <summary>
        /// Get the display name for a given role ID.
        /// </summary>
        /// <param name="roleId"></param>
        /// <returns></returns>
        public string GetRoleDisplayText(Guid roleId)
        {
            RoleSummary role = GetRoleByGuid(roleId);
            if (role != null)
            {
                // A non-empty ParentRoleId marks a nested role.
                bool ImParticipant = role.ParentRoleId != Guid.Empty;
                // True only when every role is a presentation site. The "(Projector)" suffix
                // therefore appears only in mixed collections.
                bool allRolesArePresentationSites = this.All(r => r.RoleType == RoleType.PresentationSite);
                if (ImParticipant && role.RoleType == RoleType.TabletopParticipant)
                {
                    RoleSummary parentRole = GetRoleByGuid(role.ParentRoleId);
                    if (parentRole != null)
                    {
                        int index = getIndexOfRoleAmongSiblings(role.Guid, RoleType.TabletopParticipant);
                        // For example, the third sibling by Guid under "Team A" shows as "Team A
                        // (Participant 3)".
                        return string.Format("{0} (Participant {1})", parentRole.Title, index);
                    }
                    // The parent id is set, but that parent is not in this collection.
                    return "Participant";
                }

                if (!allRolesArePresentationSites && role.RoleType == RoleType.PresentationSite)
                { 
                    return $"{role.Title} (Projector)";
                }

                return role.Title;
            }
            // Returned for Guid.Empty and for ids not in the collection.
            return "Unknown role or site";
        }

        /// <summary>
        /// Get the index of the provided role among its siblings.
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="roleType"></param>
        /// <returns></returns>
        private int getIndexOfRoleAmongSiblings(Guid roleId, RoleType roleType)
        {
            RoleSummary role = GetRoleByGuid(roleId);
            if (role != null && role.ParentRoleId != Guid.Empty)
            {
                // Siblings are ordered by Guid, so numbering does not depend on list order or
                // insertion order.
                List<RoleSummary> siblingRoles = this.Where(r => r.ParentRoleId == role.ParentRoleId && r.RoleType == roleType).OrderBy(r => r.Guid).ToList();
                // The index is 1-based. If the role is not among the siblings of roleType,
                // FindIndex gives -1, which is clamped to 0, so the result is 1.
                return Math.Max(0, siblingRoles.Any() ? siblingRoles.FindIndex(r => r.Guid == roleId) : 0) + 1;
            }
            // Root and unknown roles get 1.
            return 1;
        }

        /// <summary>
        /// Get the index of the provided role among its siblings.
        /// </summary>
        /// <param name="roleId"></param>
        /// <param name="roleType"></param>
        /// <returns></returns>
        public int GetIndexOfRoleAmongSiblings(Guid roleId, RoleType roleType)
        {
            return getIndexOfRoleAmongSiblings(roleId, roleType);
        }

        /// <summary>
        /// Get a collection of RoleSummary items that are sorted in a way that they can principled
        /// be shown in a tree view.  This collection will have all root-level items in order
        /// followed by all of those root's children in order, the root's children's children, and so on.
        /// </summary>
        /// <returns>Collection of role summary items sorted in a way that makes sense for a tree view</returns>
        public IEnumerable<RoleSummary> GetAlphabeticallySortedHierarchy()
        {
            List<RoleSummary> roleMembers = new List<RoleSummary>();
            // Roots are ordered by RoleType enum value first, then by Title.
            var rootLevelRoles = this.Where(role => role.ParentRoleId == Guid.Empty).OrderBy(r => r.RoleType).ThenBy(r => r.Title);
            foreach (RoleSummary rootRole in rootLevelRoles)
            {
                roleMembers.Add(rootRole);
                // Get child roles, sort by display text (which includes index of child in parent)
                var role = rootRole;
                // Only direct children of each root are added. Deeper descendants do not appear in
                // the result.
                var children = this.Where(r => r.ParentRoleId == role.Guid).OrderBy(r => GetRoleDisplayText(r.Guid));
                roleMembers.AddRange(children);
            }
            return roleMembers;
        }

        /// <summary>
        /// Get all the RoleSummary objects in the collection whose type matches the given RoleType enum value.
        /// </summary>
        /// <param name="roleType"></param>
        /// <returns></returns>
        public IEnumerable<RoleSummary> GetRolesOfType(RoleType roleType)
        {
            // The query is deferred, so it reflects the collection at each enumeration, not at the
            // call.
            return this.Where(r => r.RoleType == roleType).OrderBy(r => GetRoleDisplayText(r.Guid));
        }

        /// <summary>
        /// Get all of the top-level parent roles in this collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<RoleSummary> GetTopLevelRoles()
        {
            // Get all top-level roles, sort by display text (which includes index of child in parent)
            return this.Where(r => r.ParentRoleId == Guid.Empty).OrderBy(r => GetRoleDisplayText(r.Guid));
        }
    }

}
