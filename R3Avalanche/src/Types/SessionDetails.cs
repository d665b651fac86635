/*
 * Describes one session's metadata (id, state, timestamps, creator, scenario, people, role
 * assignments, snapshot id) without its history. It supports two wire formats: protobuf through
 * numbered ProtoMember fields, and binary serialization through a versioned ISerializable pair
 * with prefixed keys, where fields missing from older data fall back to defaults. Clone gives a
 * shallow member-wise copy, and Equals/GetHashCode compare every field so instances can be used as
 * dictionary keys or compared after a round trip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Represents a session, which is a playback of a scenario. This class does not contain session history, which
    /// is managed seperately.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class SessionDetails : ICloneable, ISerializable
    {
		#region Private fields

		/// <summary>
		/// Protobuf identifies fields by these tag numbers, so existing numbers must not change or
		/// be reused; a new field needs a new tag.
		/// </summary>
		[ProtoMember(1)]
		private int id;

		[ProtoMember(2)]
		private List<string> peopleInvolved;

		[ProtoMember(3)]
		private SessionState state;

		[ProtoMember(4)]
		private DateTime created;

		[ProtoMember(5)]
		private DateTime modified;

		[ProtoMember(6)]
		private string creator;

		[ProtoMember(7)]
		private string description;

		[ProtoMember(8)]
		private ScenarioKey scenarioKey;

		[ProtoMember(9)]
		private bool assessed;

		[ProtoMember(10)]
		private bool groupSession;

		[ProtoMember(11)]
		private ScenarioType scenarioType;

		[ProtoMember(12)]
		private TimeSpan duration;

        [ProtoMember(13)]
        private string caption;

        [ProtoMember(14)]
        private bool isTrashed;

        /// <summary>
        /// The initializer runs before every constructor body; the deserializing and full
        /// constructors then overwrite it.
        /// </summary>
        [ProtoMember(15)]
        private RoleAssignments roleAssignments = new RoleAssignments();

        [ProtoMember(16)]
        private Guid scenarioSnapshotId;

		#endregion

		#region ISerializable Members

		/// <summary>
		/// For serialization
		/// </summary>
		/// <param name="original_info"></param>
		/// <param name="context"></param>
		protected SessionDetails(SerializationInfo original_info, StreamingContext context)
		{
			var info = Versioning.GetDeserializer(original_info, context, typeof(SessionDetails));

			// The first group of keys is read without defaults, so they must exist in the stream;
			// later keys supply defaults and may be missing.
			id = info.GetInt32("SessionDetails_id");
			state = (SessionState)info.GetValue("SessionDetails_state", typeof(SessionState));
			created = (DateTime)info.GetValue("SessionDetails_created", typeof(DateTime));
			modified = (DateTime)info.GetValue("SessionDetails_modified", typeof(DateTime));
			creator = info.GetString("SessionDetails_creator");
			description = info.GetString("SessionDetails_description");
			scenarioKey = (ScenarioKey)info.GetValue("SessionDetails_scenarioKey", typeof(ScenarioKey));
			assessed = info.GetBoolean("SessionDetails_assessed");
			groupSession = info.GetBoolean("SessionDetails_groupSession");
			scenarioType = (ScenarioType)info.GetValue("SessionDetails_scenarioType", typeof(ScenarioType), ScenarioType.RealTimeFunctionalExercise);
			// A stream without this key leaves the list null; the PeopleInvolved getter hides that
			// from callers.
			peopleInvolved = (List<string>)info.GetValue("SessionDetails_peopleInvolved", typeof(List<string>), null);
			duration = (TimeSpan)info.GetValue("SessionDetails_duration", typeof(TimeSpan), TimeSpan.Zero);
			caption = info.GetString("SessionDetails_caption", "");
            // The key is spelled isThrashed here and in GetObjectData; both must keep the same
            // spelling, or stored values stop being read and default to false.
            isTrashed = info.GetBoolean("SessionDetails_isThrashed", false);
            roleAssignments = info.GetValue("SessionDetails_roleAssignments", new RoleAssignments());
			// Like the fields above, the snapshot id falls back to Guid.Empty when absent.
			scenarioSnapshotId = (Guid)info.GetValue("SessionDetails_scenarioSnapshotId", typeof(Guid), Guid.Empty);
		}

		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
		{
			// Every key written here must match the key read by the deserializing constructor
			// above.
			var info = Versioning.GetSerializer(original_info, context, typeof(SessionDetails));

			info.AddValue("SessionDetails_id", id);
			info.AddValue("SessionDetails_state", state);
			info.AddValue("SessionDetails_created", created);
			info.AddValue("SessionDetails_modified", modified);
			info.AddValue("SessionDetails_creator", creator);
			info.AddValue("SessionDetails_description", description);
			info.AddValue("SessionDetails_scenarioKey", scenarioKey);
			info.AddValue("SessionDetails_assessed", assessed);
			info.AddValue("SessionDetails_groupSession", groupSession);
			info.AddValue("SessionDetails_scenarioType", scenarioType);
			info.AddValue("SessionDetails_peopleInvolved", peopleInvolved);
			info.AddValue("SessionDetails_duration", duration);
			info.AddValue("SessionDetails_caption", caption);
            info.AddValue("SessionDetails_isThrashed", isTrashed);
            info.AddValue("SessionDetails_roleAssignments", roleAssignments);
			info.AddValue("SessionDetails_scenarioSnapshotId", scenarioSnapshotId);
		}

		#endregion

		/// <summary>
		/// Leaves every field at its default except roleAssignments, which the field initializer
		/// sets to an empty instance.
		/// </summary>
		public SessionDetails()
        {
            
        }

        /// <summary>
        /// Convenience form for a new session: modified is set equal to created, the state starts
        /// as PreparingForRejoin, the snapshot id is Guid.Empty and the session is not trashed.
        /// </summary>
        public SessionDetails( int id, DateTime created, string creator, string description, ScenarioKey scenarioKey, ScenarioType scenarioType, bool groupSession, List<string> peopleInvolved )
            : this( id, created, created, creator, description, scenarioKey, scenarioType, groupSession, SessionState.PreparingForRejoin, peopleInvolved, Guid.Empty, false )
        {
        }

        /// <summary>
        /// Sets assessed to false whatever the caller has, and always starts with a fresh empty
        /// RoleAssignments; duration and caption keep their defaults of zero and null.
        /// </summary>
        public SessionDetails( int id, DateTime created, DateTime modified, string creator, string description, ScenarioKey scenarioKey, ScenarioType scenarioType, bool groupSession, SessionState state, List<string> peopleInvolved, Guid scenarioSnapshotId, bool isTrashed )
        {
            this.id = id;
            this.created = created;
            this.modified = modified;
            this.state = state;
            this.creator = creator;
            this.description = description;
            this.scenarioKey = scenarioKey;
            this.scenarioType = scenarioType;
            this.groupSession = groupSession;
            this.assessed = false;
            this.peopleInvolved = peopleInvolved;
            this.scenarioSnapshotId = scenarioSnapshotId;
            this.isTrashed = isTrashed;
            this.roleAssignments = new RoleAssignments();
        }

        public override string ToString()
        {
            // For example a group session with id 7 and description Drill gives Group Session 7
            // (Drill) State: followed by the state name.
            string session_type = (groupSession) ? "Group" : "Solo";
            return string.Format("{0} Session {1} ({2}) State: {3}", session_type, id, description, state);
        }

        #region ICloneable Members and fields

        public object Clone()
        {
            // MemberwiseClone is shallow, so the clone shares the same peopleInvolved list and
            // RoleAssignments instance with the original.
            return this.MemberwiseClone();
        }

        #endregion ICloneable Members and fields


        #region Public properties

        public int Id
        {
            get { return id; }
            set {id = value;}
        }

        public SessionState State
        {
            get { return state; }
            set { state = value; }
        }

        public DateTime Created
        {
            get { return created; }
            set { created = value; }
        }

        public DateTime Modified
        {
            get { return modified; }
            set { modified = value; }
        }

        public string Creator
        {
            get { return creator; }
            set { creator = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public ScenarioKey ScenarioKey
        {
            get { return scenarioKey; }
            set { scenarioKey = value; }
        }

        public ScenarioType ScenarioType
        {
            get { return scenarioType; }
            set { scenarioType = value; }
        }

        public bool GroupSession
        {
            get { return groupSession; }
            set { groupSession = value; }
        }

        public bool Assessed
        {
            get { return assessed; }
            set { assessed = value; }
        }

        public List<string> PeopleInvolved
        {
            // When the field is null a new empty list is returned each time, and items added to
            // that list are not stored in this object.
            get { return peopleInvolved ?? new List<string>(); }
            set { peopleInvolved = value; }
        }

        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public bool IsTrashed
        {
            get { return isTrashed; }
            set { isTrashed = value; }
        }

        public RoleAssignments RoleAssignments
        {
            get { return roleAssignments; }
            set { roleAssignments = value; }
        }

		public Guid ScenarioSnapshotId
		{
			get { return scenarioSnapshotId; }
			set { scenarioSnapshotId = value; }
		}

		#endregion Public properties

        #region Equality

        /// <summary>
        /// The people list is compared with object.Equals, which for List&lt;string&gt; means the
        /// same instance, so two objects holding separate lists with equal contents compare
        /// unequal.
        /// </summary>
        protected bool Equals(SessionDetails other)
        {
            return id == other.id
                && object.Equals(peopleInvolved, other.peopleInvolved)
                && state == other.state
                && created.Equals(other.created)
                && modified.Equals(other.modified)
                && string.Equals(creator, other.creator)
                && string.Equals(description, other.description)
                && scenarioKey.Equals(other.scenarioKey)
                && assessed == other.assessed
                && groupSession == other.groupSession
                && scenarioType == other.scenarioType
                && duration.Equals(other.duration)
                && string.Equals(caption, other.caption)
                && isTrashed == other.isTrashed
                && object.Equals(roleAssignments, other.roleAssignments)
                && scenarioSnapshotId.Equals(other.scenarioSnapshotId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance even with identical fields.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SessionDetails) obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 and xoring each field spreads the values; unchecked lets the
            // products wrap around instead of throwing OverflowException.
            unchecked
            {
                int hashCode = id;
                // Tracing id 1 with no people list: 1*397 xor 0 gives 397, and the next step
                // multiplies that by 397 to 157609 before xoring in the state.
                hashCode = (hashCode*397) ^ (peopleInvolved != null ? peopleInvolved.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (int) state;
                hashCode = (hashCode*397) ^ created.GetHashCode();
                hashCode = (hashCode*397) ^ modified.GetHashCode();
                hashCode = (hashCode*397) ^ (creator != null ? creator.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (description != null ? description.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ scenarioKey.GetHashCode();
                hashCode = (hashCode*397) ^ assessed.GetHashCode();
                hashCode = (hashCode*397) ^ groupSession.GetHashCode();
                hashCode = (hashCode*397) ^ (byte) scenarioType;
                hashCode = (hashCode*397) ^ duration.GetHashCode();
                hashCode = (hashCode*397) ^ (caption != null ? caption.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ isTrashed.GetHashCode();
	            hashCode = (hashCode*397) ^ (roleAssignments != null ? roleAssignments.GetHashCode() : 0);
	            hashCode = (hashCode*397) ^ scenarioSnapshotId.GetHashCode();
                return hashCode;
            }
        }

        #endregion Equality
    }
}
