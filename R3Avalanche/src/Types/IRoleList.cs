using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    // Caution: This interface is used for other structures that may not quite fit the 
    // semantics presented here. Check the documentation of the specific class of interest
    // to understand what is allowed.
    public interface IRoleList : IAwareList<RoleSummary>
    {
        bool ContainsRole(string roleTitle);
        string[] GetRoleTitles();
        RoleSummary GetRoleByTitle(string roleTitle);
        RoleSummary[] ToArray();
        RoleSummary GetRoleByGuid(System.Guid roleId);
        IEnumerable<RoleSummary> GetChildRoles(System.Guid parentRoleId);
        string GetRoleDisplayText(System.Guid roleId);
        IEnumerable<RoleSummary> GetAlphabeticallySortedHierarchy();

        IEnumerable<RoleSummary> GetRolesOfType(RoleType roleType);
        IEnumerable<RoleSummary> GetTopLevelRoles();

        /// <summary>
        /// The index counts only siblings of the given roleType.
        /// </summary>
        int GetIndexOfRoleAmongSiblings(System.Guid roleId, RoleType roleType);
    }
}
