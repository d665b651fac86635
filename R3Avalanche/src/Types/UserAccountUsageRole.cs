/*
 * Pairs a role name with the permission set it grants; both are fixed at construction, and because
 * the permission set is a struct, the property returns a copy of it.
 */
namespace R3.Avalanche.Types
{
    public class UserAccountUsageRole
    {
        private readonly string name;
        private readonly UserPermissions permissions;

        public UserAccountUsageRole(string name, UserPermissions permissions)
        {
            this.name = name;
            this.permissions = permissions;
        }

        public string Name { get { return name; } }
        public UserPermissions Permissions { get { return permissions; } }
    }
}
