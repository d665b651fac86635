using System;
using System.Runtime.Serialization;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// Stores information about an entity that is to be assessed in a given task
	/// </summary>
	[Serializable]
	public struct AssessableEntity
	{
		/// <summary>
		/// How we should consider the entity when assessing (i.e. special 'whole group' entity, or single person, or just a role)
		/// </summary>
		private AssessableEntityType entityType;

		/// <summary>
		/// The cougaar username of the person actually fulfilling the role (ignored if EntityType.AnyPersonInRole or EntityType.EntireGroup is specified)
		/// </summary>
		private string login;

		/// <summary>
		/// The role that the person representing this entity would have to have, e.g. Bradley Driver/M2, Team Leader, Squad Leader, Maverick Controller
		/// </summary>
		private string role;

		/// <summary>
		/// The singleton representing the entire group assessment - returned by the static factory method whenever the login and role supplied are null/empty
		/// </summary>
		public static AssessableEntity ENTIRE_GROUP=new AssessableEntity(AssessableEntityType.EntireGroup,null,null);

		/// <summary>
		/// The singleton representing an unknown entity. This is used to avoid incomplete state problems where we want a placeholder that behaves validly.
		/// </summary>
		public static AssessableEntity UNKNOWN_ENTITY=new AssessableEntity(AssessableEntityType.Unknown,null,null);

		/// <summary>
		/// Public factory method - creates an assessable entity that can be anyone, so long as they are performing the specified role. Useful when assessing an entire crew, e.g.
		/// you might have tasks such as "Assess the bradley driver's  performance in this exercise"
		/// </summary>
		/// <param name="role">The role that the entity must be performing to be associated with this entity</param>
		public AssessableEntity(string role)
			: this(AssessableEntityType.AnyPersonInRole,null,role)
		{}

		/// <summary>
		/// roleId takes part in equality, so two entities with the same role text but different
		/// role IDs are not equal.
		/// </summary>
		public AssessableEntity(string role, Guid roleId)
			: this(AssessableEntityType.AnyPersonInRole, null, role,roleId)
		{}
		/// <summary>
		/// Public factory method - creates an assessable entity that needs to be performed by a particular person in a given role. Useful when assessing
		/// high-level performance of individuals and roles in a scenario, e.g. you might have tasks such as "Assess Alpha 6's performance as Squad Leader"
		/// </summary>
		/// <param name="login">The username of the individual who is assuning this role</param>
		/// <param name="role">The role that the entity must be performing to be associated with this entity</param>
		public AssessableEntity(string login,string role)
			: this(AssessableEntityType.PersonInRole,login,role)
		{}

		public AssessableEntity(string login, string role, Guid roleId)
			: this(AssessableEntityType.PersonInRole, login, role, roleId)
		{}

		/// <summary>
		/// Designated constructor, essentially wraps all the others, to ensure any future attributes don't require constructor changes
		/// </summary>
		/// <param name="entityType">The type of entity - needed where you dont specify username/role</param>
		/// <param name="login">The username of the person who needs to perform in the role specified</param>
		/// <param name="role">The role that the entity must be performing to be associated with this entity</param>
		public AssessableEntity(AssessableEntityType entityType, string login, string role)
			: this(entityType, login,role,Guid.Empty)
		{}

		public AssessableEntity(AssessableEntity reference)
            : this(reference.entityType, reference.login,reference.role,reference.roleId)
        {}

		/// <summary>
		/// Archives written before this field existed load with roleId as Guid.Empty instead of
		/// failing.
		/// </summary>
		[OptionalField]
		private Guid roleId;

		public AssessableEntity(AssessableEntityType entityType, string login, string role, Guid roleId)
		{
			this.entityType=entityType;
			// A null login or role becomes an empty string, so entities built through these
			// constructors never hold null. The property setters store whatever they are given.
			this.login=login==null ? "" : login;
			this.role=role==null ? "" : role;
			this.roleId = roleId;
		}

		/// <summary>
		/// Allows us to compare two entity objects for equality. Implementing this operator allows us to treat entity objects as value types - anyone dealing with an object
		/// must ignore the reference, assuming a different reference with the same values are still in fact the same object.
		/// </summary>
		public static bool operator ==(AssessableEntity a,AssessableEntity b)
		{
			switch (a.entityType)
			{
				// Group and unknown entities match on type alone. Login, role and roleId are
				// ignored.
				case AssessableEntityType.EntireGroup: return b.entityType == a.entityType;
				case AssessableEntityType.Unknown: return b.entityType == a.entityType;
				// Person entities need type, role, login and roleId all equal. A person and role
				// with Guid.Empty as roleId differs from the same pair with a roleId set.
				case AssessableEntityType.PersonInRole: return (b.entityType == a.entityType) && a.role == b.role && a.login == b.login && a.roleId == b.roleId;
				// Any-person entities ignore login, so logins "a" and "b" with role "Driver" are
				// equal.
				case AssessableEntityType.AnyPersonInRole: return (b.entityType == a.entityType) && a.role == b.role && a.roleId == b.roleId;
				// Types outside the four listed compare on every field.
				default: return a.entityType == b.entityType&&a.login == b.login && a.role == b.role && a.roleId == b.roleId;
			}
		}


		/// <summary>
		/// Operator needed to support comparability
		/// </summary>
		public static bool operator !=(AssessableEntity a, AssessableEntity b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Implemented to support comparability
		/// </summary>
		public override bool Equals(object obj)
		{
			// Values of other types, including null, are never equal.
			return obj is AssessableEntity&&this==(AssessableEntity)obj;
		}

		/// <summary>
		/// Implemented for completeness
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The fields are joined without a separator. So role "ab" with login "c" and role "a"
			// with login "bc" produce the same string and hash.
			return string.Format("{0}{1}{2}{3}",entityType,role,login, roleId).GetHashCode();
		}

		/// <summary>
		/// Converts to a string
		/// </summary>
		/// <returns>A string version of this entity</returns>
		public override string ToString()
		{
			switch (entityType)
			{
				case AssessableEntityType.EntireGroup:
					return "Entire Group";
				case AssessableEntityType.PersonInRole:
					// For example, login "a6" with role "Driver" gives "a6 as Driver".
					return String.Format("{0} as {1}",login,role);
				case AssessableEntityType.AnyPersonInRole:
					return role;
				case AssessableEntityType.Unknown:
					// Shouldn't ever call this
					return "Unknown Entity";
				default:
					// Enum values outside the four cases throw instead of returning text.
					throw new NotImplementedException("Unhandled entity type: "+entityType);
			}
		}

		/// <summary>
		/// For displaying a text readout of the entity.
		/// </summary>
		public string DisplayText
		{
			get
			{
				switch (entityType)
				{
					case AssessableEntityType.EntireGroup:
						return "Entire Group";
					case AssessableEntityType.PersonInRole:
						// Unlike ToString, this omits the login and shows only the role.
						return role;
					case AssessableEntityType.Unknown:
						 return "Unknown Entity";
					case AssessableEntityType.AnyPersonInRole:
						return role;
					default:
						throw new NotImplementedException("Unhandled entity type: "+entityType);
				}
			}
		}

		/// <summary>
		/// How we should consider the entity when assessing (i.e. special 'whole group' entity, or single person, or just a role)
		/// </summary>
		public AssessableEntityType EntityType
		{
			get{return entityType;}
			set{entityType=value;}
		}

		/// <summary>
		/// The cougaar username of the person actually fulfilling the role (ignored if EntityType.AnyPersonInRole or EntityType.EntireGroup is specified)
		/// </summary>
		public string Login
		{
			get{return login;}
			// Stores the value as given. Unlike the constructor, it does not turn null into an
			// empty string.
			set{login=value;}
		}

		/// <summary>
		/// The role that the person representing this entity would have to have, e.g. Bradley Driver/M2, Team Leader, Squad Leader, Maverick Controller
		/// </summary>
		public string Role
		{
			get{return role;}
			set{role=value;}
		}

        public Guid RoleId
        {
            get { return roleId; }
            set { roleId = value; }
        }

		/// <summary>
		///  Public factory method - creates an AssessableEntity object from the specified username and role, handling null/empty cases to avoid problems
		/// </summary>
		///  <param name="username">The username of the individual who is assuning this role</param>
		/// <param name="roleTitle">The role that the entity must be performing to be associated with this entity</param>
		/// <returns>An AssessableEntity object representing the specified user/role combination</returns>
		public static AssessableEntity CreateFromUserAndRole(string username, string roleTitle)
		{
			// Both empty gives the shared group entity. If only one is empty, a person-in-role
			// entity is still created. For example, (null, "Driver") becomes login "" and role
			// "Driver".
			if ((String.IsNullOrEmpty(username)) && (String.IsNullOrEmpty(roleTitle)))
			{
				return ENTIRE_GROUP;
			}
			else
			{
				return new AssessableEntity(username,roleTitle);
			}
		}
		public AssessableEntity Clone()
		{
			// A value copy that keeps type, login, role and roleId.
			return new AssessableEntity(this);
		}
    }
}
