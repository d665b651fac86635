using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An interface that can be applied to any kind of structure mapping roles to
    /// people. This will facilitate its use in multiple places, including on the client,
    /// in the server, and in the database.
    /// Although the full interface does allow for us to have multiple people in a single\
    /// role, we no longer need or want that functionality
    /// </summary>
    public interface IRoleAssignments : IRoleLookup
    {
        /// <summary>
        /// Roles are named by title here, but by Guid in the overloads that take an IRoleList.
        /// </summary>
        void AssignPersonToRole(string login, string role_title);
        void UnassignPersonFromRole(string login, string role_title);
        void UnassignPersonFromAllRoles(string login);


        bool IsUserAssignedAnyRoles(string login);

        bool IsUserAssignedToRole(string userLogin, string roleTitle);
        /// <summary>
        /// Obsolete without error set, so callers get a compiler warning, not an error.
        /// </summary>
        [System.Obsolete("Use GetPersonAssignedToRole instead - a single role can no longer be taken by multiple people")]
        string[] GetPeopleAssignedToRole(string role_title);
        string GetPersonAssignedToRole(string role_title);
        /// <summary>
        /// Same signature as in IRoleLookup, so one implementation satisfies both.
        /// </summary>
        string GetPersonAssignedToRole(System.Guid roleId, IRoleList rolesInvolved);

        IRoleQuantities GetUsedRolesFor(IParticipantList people_involved);

        IEnumerable<System.Guid> GetUsedRoleIds(IRoleList rolesInvolved);

        IEnumerable<RoleSummary> GetUsedRoles(IRoleList rolesInvolved);

        /// <summary>
        /// The copy is typed as the interface.
        /// </summary>
        IRoleAssignments Clone();
    }
}
