/*
 * Tracks how many positions each role title offers, stored in a Hashtable that maps a title to an
 * int count. SetRolePositions and AddRolePositions delete a role instead of storing a zero count.
 * Each change that alters the table raises RolesChanged with the change kind and the title.
 * GetRemainingAvailability subtracts the people already assigned and returns a new instance
 * holding only the roles that still have room. Persistence goes through Versioning wrappers, and a
 * text round trip goes through SerializeUtils.
 */
using System;
using System.Collections;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// The number of positions available for each role.
    /// </summary>
    [Serializable]
    public class RoleQuantities : IRoleQuantities
    {
        /// <summary>
        /// holds pairs of roleTitle and numberOfPositions
        /// </summary>
        private Hashtable roleQuantities;

        /// <summary>
        /// Construct RoleQuantities in serialization.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        protected RoleQuantities(SerializationInfo original_info, StreamingContext context)
        {
            // A missing or null table is replaced with an empty one so that no other method needs
            // a null check.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RoleQuantities));
            this.roleQuantities = (Hashtable)info.GetValue("RoleQuantities_roleQuantities", typeof(Hashtable));
            if (this.roleQuantities == null)
                this.roleQuantities = new Hashtable();
        }

        /// <summary>
        /// Serialize a RoleQuantities.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RoleQuantities));

            info.AddValue("RoleQuantities_roleQuantities", this.roleQuantities);
        }

        public RoleQuantities()
        {
            roleQuantities = new Hashtable();
        }

        /// <summary>
        /// Copies the count for each title of any IRoleQuantities; a null reference yields an empty
        /// instance.
        /// </summary>
        public RoleQuantities(IRoleQuantities reference) : this()
        {
            roleQuantities = new Hashtable();
            if (reference != null)
            {
                string[] roleTitles = reference.GetRoleTitles();
                foreach (string roleTitle in roleTitles)
                    this.roleQuantities[roleTitle] = reference.GetNumberOfPositionsForRole(roleTitle);
            }
        }

        public RoleQuantities(IRoleList roles)
            : this()
        {
            // Every listed role gets one position; duplicate titles collapse into a single entry
            // with a count of 1.
            foreach (RoleSummary roleSummary in roles)
                roleQuantities[roleSummary.Title] = 1;
        }

        /// <summary>
        /// An existing title throws RoleException; otherwise listeners see RolePositionsUpdated
        /// from SetRolePositions, followed by RoleAdded.
        /// </summary>
        public void AddRole(string role_title, int num_positions)
        {
            if (roleQuantities.ContainsKey(role_title))
            {
                throw new RoleException("Role '" + role_title + "' already added");
            }
            else
            {
                this.SetRolePositions(role_title, num_positions);
                fireRolesChangeEvent(RolesChangeType.RoleAdded, role_title);
            }
        }

        public bool ContainsRole(string role_title)
        {
            return roleQuantities.ContainsKey(role_title);
        }

        public void AddRolePositions(string role_title, int positions_to_add)
        {
            // A negative increment is ignored without an event. For example, 2 plus 3 stores 5 and
            // fires an update, while adding 0 to an absent role gives 0 and routes to DeleteRole,
            // which does nothing.
            if (positions_to_add >= 0)
            {
                int currentPositions = roleQuantities.ContainsKey(role_title) ? (int) roleQuantities[role_title] : 0;
                int newPositions = currentPositions + positions_to_add;
                if (newPositions > 0)
                {
                    roleQuantities[role_title] = newPositions;
                    fireRolesChangeEvent(RolesChangeType.RolePositionsUpdated, role_title);
                }
                else
                {
                    this.DeleteRole(role_title);
                }
            }
        }

        public void SetRolePositions(string role_title, int num_positions)
        {
            // A zero count removes the role; any other value, a negative one included, is stored
            // as given.
            if (num_positions == 0)
            {
                this.DeleteRole(role_title);
            }
            else
            {
                roleQuantities[role_title] = num_positions;
                fireRolesChangeEvent(RolesChangeType.RolePositionsUpdated, role_title);
            }
        }

        public void DeleteRole(string role_title)
        {
            // A title that is not present is ignored, and no event fires.
            if (roleQuantities.ContainsKey(role_title))
            {
                roleQuantities.Remove(role_title);
                fireRolesChangeEvent(RolesChangeType.RoleDeleted, role_title);
            }
        }

        public string[] GetRoleTitles()
        {
            // The order follows Hashtable enumeration, not the order in which roles were added.
            string[] roleTitles = new string[roleQuantities.Keys.Count];
            roleQuantities.Keys.CopyTo(roleTitles, 0);
            return roleTitles;
        }

        public int GetNumberOfPositionsForRole(string role_title)
        {
            // A null or empty title returns 0 before the table is touched, because
            // Hashtable.ContainsKey throws on a null key.
            if(string.IsNullOrEmpty(role_title))
                return 0;
            if (!roleQuantities.ContainsKey(role_title))
                return 0;
            return (int) roleQuantities[role_title];
        }

        /// <summary>
        /// Example: a role with 3 positions and 1 assigned person appears in the result with 2; a
        /// role with 2 of 2 filled is left out. The result starts with no event subscribers.
        /// </summary>
        public IRoleQuantities GetRemainingAvailability(IRoleAssignments assignmentsSoFar)
        {
            RoleQuantities remainingRoleQuantities = new RoleQuantities();
            foreach (string roleTitle in GetRoleTitles())
            {
                int numPositions = this.GetNumberOfPositionsForRole(roleTitle);
                int numAssigned = assignmentsSoFar.GetPeopleAssignedToRole(roleTitle).Length;
                int numAvailable = numPositions - numAssigned;
                if ( numAvailable > 0 )
                    remainingRoleQuantities.AddRole(roleTitle, numAvailable);
            }
            return remainingRoleQuantities;
        }

        public override string ToString()
        {
            string output = "Roles available" + "\n" + "---------------------------------" + "\n";
            foreach (string role_title in roleQuantities.Keys)
            {
                output += String.Format("Role: {0}  ({1} positions) \n", role_title, roleQuantities[role_title]);
            }
            output += "---------------------------------" + "\n";
            return output;
        }

        public IRoleQuantities Clone()
        {
            // Goes through the copy constructor, so the counts are copied but RolesChanged
            // subscribers are not.
            return new RoleQuantities((IRoleQuantities) this);
        }

        public String ToText()
        {
            return SerializeUtils.ToText(this);
        }

        public static IRoleQuantities FromText(string text)
        {
            // Empty text gives an empty instance; other text is cast with "as", so text holding a
            // different type yields null.
            if (text == "")
                return new RoleQuantities();
            return SerializeUtils.FromText(text) as IRoleQuantities;
        }

        public event RolesChangeHandler RolesChanged;

        private void fireRolesChangeEvent(RolesChangeType changeType, string roleTitle)
        {
            // Raises the event only when at least one handler is subscribed.
            if (RolesChanged != null)
                this.RolesChanged(this, new RolesChangeArgs(changeType, roleTitle));
        }
    }

}
