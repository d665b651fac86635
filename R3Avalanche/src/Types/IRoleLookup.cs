/*
 * Declares lookups from a person's login to roles, either as title strings or as RoleSummary and
 * Guid within a given IRoleList, and the reverse lookup from a role Guid to a person.
 */
namespace R3.Avalanche.Types
{
    public interface IRoleLookup
    {
        /// <summary>
        /// Returns an array of titles where the other lookups return a single role; it is marked
        /// Obsolete.
        /// </summary>
        [System.Obsolete]
        string[] GetRolesForPerson(string login);
        string GetMainRoleForPerson(string login);
        bool HasRole(string login);
        RoleSummary GetMainRoleForPerson(string login, IRoleList rolesAvailable);

        System.Guid GetRoleIdForPerson(string login, IRoleList rolesInvolved);

        RoleSummary GetRoleForPerson(string login, IRoleList rolesInvolved);


        string GetPersonAssignedToRole(System.Guid roleId, IRoleList rolesInvolved);
    }
}
