using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Linq;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Maps each login to exactly one role title. AssignPersonToRole keeps each title held by at
	/// most one login.
	/// </summary>
	[Serializable]
	[ProtoContract]
	public class RoleAssignments : IRoleAssignments, IRoleLookup
	{
		/// <summary>
		/// The key is the login and the value is the role title. Field number 1 is the protobuf
		/// wire identity.
		/// </summary>
		[ProtoMember(1)]
		private Dictionary<string, string> roleListsPerPerson;

		public RoleAssignments()
		{
            roleListsPerPerson = new Dictionary<string, string>();
		}

		// 
		// define custom serialization logic so new versions can safely read serialized data.
		//

		// deserialize
		protected RoleAssignments(SerializationInfo original_info, StreamingContext context)
		{
			// The stored value is read as object because saved data may hold either this
			// dictionary or an older Hashtable.
			ISerializationInfo info_enumerator = Versioning.GetDeserializer(original_info, context, typeof(RoleAssignments));

			var savedRoles = info_enumerator.GetValue("roleListsPerPerson", typeof(object), null);
            // The older format is not a Dictionary<string, string>, so "as" yields null and falls
            // through to the conversion below.
            roleListsPerPerson = savedRoles as Dictionary<string, string>;
            if (roleListsPerPerson == null)
            {
                roleListsPerPerson = new Dictionary<string, string>();
                var people_and_roles = savedRoles as Hashtable;
                if (people_and_roles != null)
                    foreach (DictionaryEntry entry in people_and_roles)
                    {
                        string key = (string)entry.Key;
                        // Each person now has one role. A null or empty StringCollection drops
                        // that person entirely.
                        StringCollection value = (StringCollection)entry.Value;
                        // in the two-roles-per-person days, just grab the first role...
                        if (value != null && value.Count > 0)
                            roleListsPerPerson[key] = value[0];
                    }
            }
		}

		//  serialize
		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			ISerializationInfo info_enumerator = Versioning.GetSerializer(original_info, context, typeof(RoleAssignments));
			info_enumerator.AddValue("roleListsPerPerson", roleListsPerPerson);
		}

		/// <summary>
		/// AssignPersonToRole: Register that a person has been assigned to a role.
		/// </summary>
		/// <param name="login">Login of the person to be associated with the provided role</param>
		/// <param name="role_title">A role that should be added to that person's list of roles</param>
		public void AssignPersonToRole(string login, string role_title)
		{
            // Throws when any login, this one included, already holds the title. The check is
            // ordinal and case-sensitive.
            if (roleListsPerPerson.ContainsValue(role_title))
                throw new RoleException("The role '" + role_title + "' is already taken by someone else.");
            // The indexer overwrites, so a person who had another role loses it.
            roleListsPerPerson[login] = role_title;
        }

        /// <summary>
        /// UnassignPersonFromRole: Remove the provided role from the provided person.
        /// </summary>
        /// <param name="login">Login of the person to be removed from the provided role</param>
        /// <param name="role_title">A role that should be removed from that person's list of roles</param>
        public void UnassignPersonFromRole(string login, string role_title)
		{
            // Removes the person only when their current role equals role_title. Otherwise nothing
            // changes.
            if (IsUserAssignedToRole(login, role_title))
                roleListsPerPerson.Remove(login);
        }

		/// <summary>
		/// Remove the provided person from the list of users associated with ANY role.
		/// </summary>
		/// <param name="login"></param>
		public void UnassignPersonFromAllRoles(string login)
		{
            roleListsPerPerson.Remove(login);
        }

		//
		// determine if this person has been assigned any roles.
		//
		public bool IsUserAssignedAnyRoles(string login)
		{
			return roleListsPerPerson.ContainsKey(login);
		}

        public bool IsUserAssignedToRole(string userLogin, string roleTitle)
	    {
            // scan user's roles for the requested role
            return roleListsPerPerson.ContainsKey(userLogin) && (roleListsPerPerson[userLogin] == roleTitle);
		}
		
		// GetRolesForPerson with the given login name.  Only returns non-null non-blank roles.
		[Obsolete("There is no longer a one-to-many association between people and roles. Use GetMainRoleForPerson instead.")]
		public string[] GetRolesForPerson(string login)
		{
            // Returns an empty array when the person has no role, and never an array holding null.
            string role_for_perosn = GetMainRoleForPerson(login);
            return !String.IsNullOrEmpty(role_for_perosn) ? new string[] { role_for_perosn } : new string[0];  
		}
        
        public string GetMainRoleForPerson(string login)
        {
            return roleListsPerPerson.ContainsKey(login) ? roleListsPerPerson[login] : null;
        }

        public bool HasRole(string login)
        {
            return roleListsPerPerson.ContainsKey(login);
        }

        /// <summary>
        /// Get the first available RoleSummary object in the provided set of roles
        /// that is associated with the provided user login.
        /// </summary>
        /// <param name="login">The login of the user for whom role data is being requested.</param>
        /// <param name="rolesAvailable">The set of roles to search in for a matching role title.</param>
        /// <returns>A role object whose title matches one of the roles associated with the provided login (null if none found)</returns>
        public RoleSummary GetMainRoleForPerson(string login, IRoleList rolesAvailable)
        {
            var title = GetMainRoleForPerson(login);
            // Null when the person has no role at all.
            return title != null ? rolesAvailable.GetRoleByTitle(title) : null;
        }

		/// <summary>
		/// GetRoleIdForPerson: Returns the GUID of the given person's role from the provided rolesInvolved object.
		/// </summary>
		/// <param name="login">Login name of the person whose role it is requested.</param>
		/// <param name="rolesInvolved">The Roles object to use to convert the role title to a GUID.</param>
		/// <returns>The GUID assigned to this person's role in the given Roles object</returns>
		public Guid GetRoleIdForPerson(string login, IRoleList rolesInvolved)
		{
            // Guid.Empty when the role list has no matching role object.
            var role = rolesInvolved.GetRoleByTitle(GetMainRoleForPerson(login));
            return role != null ? role.Guid : Guid.Empty;
		}

		public RoleSummary GetRoleForPerson(string login, IRoleList rolesInvolved)
		{
			Guid roleId = GetRoleIdForPerson(login, rolesInvolved);
			// RoleCollection.GetRoleByGuid returns null for Guid.Empty, so this returns null when
			// the title cannot be resolved.
			return rolesInvolved.GetRoleByGuid(roleId);
		}

		/// <summary>
		/// GetPeopleAssignedToRole:
		/// Scans the assignments to determine if the role passed in is participating, then returns
		/// all people associated with that role.
		/// </summary>
		/// <param name="role_title"></param>
		/// <returns>Array of people that are involved in this role.</returns>
		public string[] GetPeopleAssignedToRole(string role_title)
		{
            // Because a title has at most one holder, the result has zero or one entry.
            if (!roleListsPerPerson.ContainsValue(role_title))
                return new string[0];
            var assignment = roleListsPerPerson.FirstOrDefault(pair => pair.Value == role_title);
            return new string[] { assignment.Key };
		}

        public string GetPersonAssignedToRole(string role_title)
        {
            if (String.IsNullOrEmpty(role_title))
                return null;
            // Null or empty titles return null. The guard requires an exact, ordinal match before
            // the lookup runs.
            return roleListsPerPerson.ContainsValue(role_title) ? roleListsPerPerson.FirstOrDefault(pair => String.Equals(pair.Value, role_title, StringComparison.OrdinalIgnoreCase)).Key : null;
        }
        
        public string GetPersonAssignedToRole(Guid roleId, IRoleList rolesInvolved)
        {
            var role = rolesInvolved.GetRoleByGuid(roleId);
            return role != null ? GetPersonAssignedToRole(role.Title) : null;
        }

		/// <summary>
		/// GetUsedRolesFor:  Retrieves all used roles for the people involved in this scenario.
		/// </summary>
		/// <param name="people_involved">All of the involved people in this scenario.</param>
		/// <returns>Object containing all of the role specs that are associated with at least
		///          one user.</returns>
		public IRoleQuantities GetUsedRolesFor(IParticipantList people_involved)
		{
			// Each listed person adds one position for their role, and people without a role add
			// none. A null list gives empty quantities.
			RoleQuantities usedRoles = new RoleQuantities();
			string[] allPeople = people_involved != null ? people_involved.GetPeopleInvolved() : null;

			if (allPeople != null)
			{
				foreach (string login in allPeople)
				{
					// The array has zero or one title, so each person counts at most once.
					string[] roles = GetRolesForPerson(login);
					foreach( string role in roles )
						usedRoles.AddRolePositions(role, 1);
				}
			}
			return usedRoles;
		}
        
		public IEnumerable<Guid> GetUsedRoleIds(IRoleList rolesInvolved)
		{
			List<Guid> rolesUsed = new List<Guid>();

            // Every assigned title must exist in rolesInvolved. Each value is dereferenced without
            // a null check.
            foreach (var thisRole in roleListsPerPerson.Values.ToList())
            {
                var role = rolesInvolved.GetRoleByTitle(thisRole);
                rolesUsed.Add(role.Guid);
            }

			return rolesUsed;
		}

		/// <summary>
		/// GetUsedRoles:  
		/// Returns a list of all the roles that are associated with at least one user.
		/// </summary>
		/// <returns>List of roles that are actually being used.</returns>
		public IEnumerable<RoleSummary> GetUsedRoles(IRoleList rolesInvolved)
		{
			// One entry per assigned person, in dictionary enumeration order.
			return roleListsPerPerson.Values.ToList().Select(rolesInvolved.GetRoleByTitle).ToList();
		}

		/// <summary>
		/// Make a deep copy of the role object
		/// </summary>
		/// <returns></returns>
		public IRoleAssignments Clone()
		{
			// Titles and logins are immutable strings, so a new dictionary makes the copy fully
			// independent.
			return new RoleAssignments { roleListsPerPerson = new Dictionary<string, string>(roleListsPerPerson) };
		}

		// generate data that can be saved as a line in a file.
		public string ToLineData()
		{
			// Writes one "login=title" line per assignment, for example "user1=Leader\n".
			// FromLineData reads this back.
			string data = "";
			foreach (var entry in roleListsPerPerson)
			{
				string login = entry.Key;
				string role = entry.Value;
				data += String.Format("{0}={1}\n", login, role);
			}
			return data;
		}
		public static RoleAssignments FromLineData(string data)
		{
			RoleAssignments roles = new RoleAssignments();
			data = data ?? "";
			// A null input is treated as empty, and blank lines are skipped.
			foreach (string item in data.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries))
				try
				{
					// Only lines with exactly two non-empty parts are used. "a=b=c" gives three
					// parts and "a=" gives one, so both are ignored.
					string[] keyvalue = item.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
					if (keyvalue.Length == 2)
					{
						var login = keyvalue[0];
						var title = keyvalue[1];
						// A title already taken throws RoleException. That line is logged and
						// skipped, and the rest still loads.
						roles.AssignPersonToRole(login, title);
					}
				}
				catch (Exception ex)
				{
					Devel.CriticalWriteException(ex);
				}
			return roles;
		}
	}
}
