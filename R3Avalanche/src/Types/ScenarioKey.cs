using System;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// This struct exists to distinguish a <see cref="Scenario"/>
    /// which is stored in the database from one which is not.  A non-database stored
    /// scenario can still have its Guid changed as a definition in the abstract concept of a
    /// Scenario is that it has a set of versions; a new Guid on a non-saved scenario changes its
    /// name, whereas a new Guid on a saved Scenario should result in creating a new (0th) version
    /// of another scenario instead.
	/// </summary>
    [Serializable]
    [ProtoContract]
    public struct ScenarioKey : IComparable, ISerializable
    {
        #region network serialization methods
        /// <summary>
        /// Tags 1 and 2 identify the fields on the protobuf wire. Renumbering them breaks reading
        /// existing data.
        /// </summary>
        [ProtoMember (1)]
        private int scenarioId;
        [ProtoMember (2)]
        private int versionNumber;

        // The special constructor is used to deserialize values.
        public ScenarioKey (SerializationInfo original_info, StreamingContext context)
        {
            // Entry names must match those written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer (original_info, context, typeof(ScenarioKey));
            scenarioId = info.GetInt32 ("ScenarioKey_scenarioId");
            versionNumber = info.GetInt32 ("ScenarioKey_versionNumber");
        }

        public void GetObjectData (SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer (original_info, context, typeof(ScenarioKey));
            info.AddValue ("ScenarioKey_scenarioId", scenarioId);
            info.AddValue ("ScenarioKey_versionNumber", versionNumber);
        }
        #endregion

        /// <summary>
        /// Checked for equality.
        /// </summary>
        public static bool operator == (ScenarioKey a, ScenarioKey b)
        {
            // Both parts must match, so ScenarioKey(5) (version -1) is not equal to ScenarioKey(5,
            // 0).
            return ((a.scenarioId == b.scenarioId) 
                && (a.versionNumber == b.versionNumber));
        }

        /// <summary>
        /// Checked for inequality.
        /// </summary>
        public static bool operator != (ScenarioKey a, ScenarioKey b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Checked for equality rather than object reference equality.
        /// </summary>
        public override bool Equals (object obj)
        {
            if (obj is ScenarioKey)
            {
                return this == (ScenarioKey) obj;
            }

            return false;
        }

        /// <summary>
        /// General-purpose hash based on the scenario id and version number.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode ()
        {
            // Hashes the text "id.version", so (12, 3) hashes "12.3" and (1, 23) hashes "1.23".
            // Equal keys always give equal hashes. Each call allocates a string.
            return String.Format ("{0}.{1}", scenarioId, versionNumber).GetHashCode ();
        }

        /// <summary>
        /// None ScenarioKey which is never valid.
        /// </summary>
        public static ScenarioKey None = new ScenarioKey (-1, -1);

        /// <summary>
        /// Public constructor
        /// </summary>
        public ScenarioKey (int scenarioId)
        {
            this.scenarioId = scenarioId;
            // Version -1 makes IsLatestVersionRequest true.
            this.versionNumber = -1;
        }

        /// <summary>
        /// Public constructor
        /// </summary>
		public ScenarioKey(int scenarioId, int versionNumber){
			this.scenarioId = scenarioId;
			this.versionNumber = versionNumber;
		}

		#region properties

        /// <summary>
        /// The scenario ID.
        /// </summary>
		public int ScenarioId{
			get { return this.scenarioId; }
			set { this.scenarioId = value; }
		}

/// <summary>
/// The scenario verion number (-1 if all versions included).
/// </summary>
		public int VersionNumber{
			get { return this.versionNumber; }
			set { this.versionNumber = value; }
		}

        /// <summary>
        /// True if this key can be matched against any version of the scenario at it's
        /// most recent version.
        /// </summary>
        public bool IsLatestVersionRequest
        {
            // Any negative version counts, including the one in None.
            get { return versionNumber < 0; }
        }

        #endregion

        /// <summary>
        /// Formats the key as a string.
        /// </summary>
        /// <returns></returns>
		public override string ToString(){
			// For example "(#12, version 3)".
			return String.Format ("(#{0}, version {1})", scenarioId, versionNumber);
		}

        /// <summary>
        /// Standard comparison method.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // A null or non-key argument returns -1. Keys sort by id, then version, so version -1
            // sorts before every real version of the same id.
            if (!(obj is ScenarioKey)) return -1;
            ScenarioKey other = (ScenarioKey)obj;

            if (this.scenarioId > other.scenarioId) return 1;
            if (this.scenarioId < other.scenarioId) return -1;

            if (this.VersionNumber > other.VersionNumber) return 1;
            if (this.VersionNumber < other.VersionNumber) return -1;

            return 0;
        }
    }
}
