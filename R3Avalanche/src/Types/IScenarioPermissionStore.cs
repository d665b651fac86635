using R3.Avalanche.SimTypes;
using System.Collections.Generic;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Abstracts behaviour for scenario permission persistence
    /// </summary>
    public interface IScenarioPermissionStore : IAvailabilityTestable
    {
        /// <summary>
        /// Get user and group permissions for a scenario.  
        /// This returns the defaults if they are not set
        /// </summary>
        /// <param name="scenarioId">Scenario's id</param>
        /// <param name="userPermission">Returns user permissions for scenario</param>
        /// <param name="groupPermission">Returns group permissions for scenario</param>
        void GetPermissionLists(int scenarioId,
            out Dictionary<string, ScenarioPermissions> userPermission,
            out Dictionary<System.Guid, ScenarioPermissions> groupPermission);

        /// <summary>
        /// If any values are null, then leave them as they are in the database, do not update (ie. we do not permit having nulls in the permission tables)
        /// </summary>
        /// <param name="scenarioId"></param>
        /// <param name="sharingEnabled"></param>
        /// <param name="userPermission"></param>
        /// <param name="groupPermission"></param>
        void UpdatePermissionLists(int scenarioId, bool? sharingEnabled, Dictionary<string, ScenarioPermissions> userPermission,
            Dictionary<System.Guid, ScenarioPermissions> groupPermission);

        /// <summary>
        /// Gets the scenario ids that the given user may access with all of the given permissions
        /// </summary>
        /// <param name="userLogin">Login to test permissions for</param>
        /// <param name="relatedUserGroupIds">Groups that the user belongs to</param>
        /// <param name="requiredPermissions">Permissions that the user must have against the scenario</param>
        /// <returns>Scenario ids matching the request</returns>
        Set<int> GetPermittedScenarioIds(string userLogin, Set<System.Guid> relatedUserGroupIds, Set<ScenarioPermission> requiredPermissions);
    }
}
