/*
 * Declares a table from role titles to numbers of positions, with adding, setting, increasing and
 * deleting roles, cloning, text output and a RolesChanged event.
 */
namespace R3.Avalanche.Types
{
    public interface IRoleQuantities
    {
        event RolesChangeHandler RolesChanged;

        string[] GetRoleTitles();
        int GetNumberOfPositionsForRole(string role_title);
        void AddRole(string role_title, int num_positions);
        bool ContainsRole(string role_title);
        void SetRolePositions(string role_title, int num_positions);
        void AddRolePositions(string role_title, int new_positions);
        void DeleteRole(string role_title);
        /// <summary>
        /// Takes the assignments made so far and returns another IRoleQuantities for the positions
        /// that remain.
        /// </summary>
        IRoleQuantities GetRemainingAvailability(IRoleAssignments assignmentsSoFar);
        IRoleQuantities Clone();

        string ToText();
    }
}
