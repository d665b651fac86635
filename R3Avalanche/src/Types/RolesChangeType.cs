/*
 * Kinds of role change: added, deleted, or positions updated.
 */
namespace R3.Avalanche.Types
{
    public enum RolesChangeType
    {
        RoleAdded,
        RoleDeleted,
        RolePositionsUpdated,
    }
}
