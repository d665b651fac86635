/*
 * Holds one robot's identity and contact details for a scenario: a robot ID, a description, a role
 * title, an email, a phone number and an initial-visibility flag, plus a Guid and a
 * ScenarioElementKey built from it. It is serialized in two ways. Protobuf uses the ProtoMember
 * tags on the fields. ISerializable uses Versioning-wrapped SerializationInfo entries with
 * prefixed names. The Key getter rebuilds the key from the guid when the key is missing, invalid
 * or out of step with the guid. This matters after deserialization or guid substitution. The
 * explicit ICategorizableItem members supply the caption, sub-caption, tooltip and index text for
 * category lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using ProtoBuf;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds information about a robot to control.
    /// </summary>
    [ProtoContract]
    [Serializable]
    public class RobotSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, ISerializable
    {
        /// <summary>
        /// Marks a robot that has no real ID yet; IsNewItem compares robotId to it, and the
        /// parameterless constructor passes the same literal.
        /// </summary>
        private const string NEW_ROBOT_ID = "unknown";

        /// <summary>
        /// Protobuf wire tags 1 to 8 identify each field in stored data, so changing or reusing a
        /// number stops older data from reading back into the right field.
        /// </summary>
        [ProtoMember(1)]
        private Guid guid;
        [ProtoMember(2)]
        private ScenarioElementKey key;
        /// <summary>
        /// robotId also serves as Id, as the category index key and as one of the three values
        /// IsMatch accepts.
        /// </summary>
        [ProtoMember(3)]
        private string robotId;
        [ProtoMember(4)]
        private string description;
        [ProtoMember(5)]
        private string roleTitle;
        [ProtoMember(6)]
        private string emailAddress;
        [ProtoMember(7)]
        private string phoneNumber;
        /// <summary>
        /// The five-argument constructor sets this to true.
        /// </summary>
        [ProtoMember(8)]
        private bool initiallyVisible;

        public const string CATEGORY_NAME = "Robots";

        /// <summary>
        /// robotId and description are compared with ordinal string Equals, while the other strings
        /// go through Scenario.ImportExportStringCompare; the key is not compared at all.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj) return true;

            RobotSummary robot = obj as RobotSummary;
            if (robot == null) return false;

            if (!this.robotId.Equals(robot.robotId)) return false;
            if (!this.description.Equals(robot.description)) return false;
            if (!Scenario.ImportExportStringCompare(roleTitle, robot.roleTitle)) return false;
            if (!Scenario.ImportExportStringCompare(emailAddress, robot.emailAddress)) return false;
            if (!Scenario.ImportExportStringCompare(phoneNumber, robot.phoneNumber)) return false;
            if (initiallyVisible != robot.initiallyVisible) return false;
            // Data alone is not enough for equality: two summaries built separately with identical
            // arguments get different NewGuid values and so compare unequal.
            if (robot.guid != this.guid) return false;

            return true;
        }

        public object GetKeyForDisplay()
        {
            return typeof(RobotSummary);
        }

        public ScenarioFeatureType FeatureType
        {
            get { return ScenarioFeatureType.Robot; }
        }

        /// <summary>
        /// Robots reference no content, and this returns null rather than an empty sequence, so
        /// callers enumerating it must check for null first.
        /// </summary>
        public IEnumerable<string> UsedContentIds
        {
            get { return null; }
        }

        /// <summary>
        /// Uses only the guid; Equals also requires matching guids, so equal summaries hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.guid.GetHashCode();
        }

        public object Clone()
        {
            // The copy constructor keeps the same guid, so the clone equals the source until
            // either one is edited.
            return new RobotSummary(this);
        }

        /// <summary>
        /// Builds a new item: robotId "unknown" makes IsNewItem true, the other text fields are
        /// empty and the robot starts visible.
        /// </summary>
        public RobotSummary() : this ("unknown", "", "", "", "")
        {
        }

        public RobotSummary(string robotId, string description, string roleTitle, string emailAddress, string phoneNumber) : this(robotId, description, roleTitle, emailAddress, phoneNumber, true)
        {
        }

        public RobotSummary(string robotId, string description, string roleTitle, string emailAddress, string phoneNumber, bool initiallyVisible)
        {
            // Each constructed summary gets a fresh guid, and its key is built as a root robot key
            // from that guid.
            this.guid = Guid.NewGuid();
            this.key = ScenarioElementKey.CreateRobotKey(this.guid);
            this.robotId = robotId;
            this.description = description;
            this.roleTitle = roleTitle;
            this.emailAddress = emailAddress;
            this.phoneNumber = phoneNumber;
            this.initiallyVisible = initiallyVisible;
        }

        public RobotSummary(RobotSummary reference)
        {
            // Reads through the Key property, so the source's key is repaired first if it was
            // missing or stale.
            this.guid = reference.Guid;
            this.key = reference.Key;
            this.robotId = reference.RobotId;
            this.description = reference.Description;
            this.roleTitle = reference.RoleTitle;
            this.emailAddress = reference.EmailAddress;
            this.phoneNumber = reference.PhoneNumber;
            this.initiallyVisible = reference.InitiallyVisible;
        }

        /// <summary>
        /// Construct RobotSummary in serialization.
        /// </summary>
        /// <param name="original_info">For serialization.</param>
        /// <param name="context">For serialization.</param>
        protected RobotSummary(SerializationInfo original_info, StreamingContext context)
        {
            // Only the fields are read here; key is left null, and the Key getter builds it from
            // the guid on first access.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RobotSummary));
            this.guid = (Guid)info.GetValue("RobotSummary_guid", typeof(Guid), Guid.Empty);
            this.robotId = info.GetString("RobotSummary_robotId");
            this.description = info.GetString("RobotSummary_description");
            this.roleTitle = info.GetString("RobotSummary_roleTitle");
            this.emailAddress = info.GetString("RobotSummary_emailAddress");
            this.phoneNumber = info.GetString("RobotSummary_phoneNumber");
            this.initiallyVisible = info.GetBoolean("RobotSummary_initiallyVisible");

            // Data written without a guid (read back as Guid.Empty) gets a fresh one, because
            // equality, hashing and the key all depend on it.
            if (this.guid == Guid.Empty)
                this.guid = Guid.NewGuid();
        }

        /// <summary>
        /// Writes the same entry names the serialization constructor reads; the key is not written
        /// and is rebuilt from the guid after loading.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RobotSummary));
            info.AddValue("RobotSummary_guid", this.guid);
            info.AddValue("RobotSummary_robotId", this.robotId);
            info.AddValue("RobotSummary_description", this.description);
            info.AddValue("RobotSummary_roleTitle", this.roleTitle);
            info.AddValue("RobotSummary_emailAddress", this.emailAddress);
            info.AddValue("RobotSummary_phoneNumber", this.phoneNumber);
            info.AddValue("RobotSummary_initiallyVisible", this.initiallyVisible);

        }

        /// <summary>
        /// A generated GUID to locally differentiate this item.
        /// </summary>
        public Guid Guid
        {
            get { return this.guid; }
        }

        [XmlIgnore]
        public ScenarioElementKey Key
        {
            get
            {
                // A null or Invalid key becomes a root robot key; a key whose UniqueId differs
                // from the guid is rebuilt under the same Parent. For example, right after
                // deserialization key is null, so the first read builds it from the restored guid.
                if (this.key == null || this.key.ElementType == ScenarioElementKeyTypes.Invalid)
                    this.key = ScenarioElementKey.CreateRobotKey(this.guid);
                else if (this.key.UniqueId != this.guid)
                    this.key = ScenarioElementKey.CreateRobotKey(this.key.Parent, this.guid);
                return this.key;
            }
            // The assigned key is kept as given until the next read, which may replace it if it
            // does not match the guid.
            set { this.key = value; }
        }

        public bool IsNewItem { get { return this.robotId == NEW_ROBOT_ID; } }

        public string Id { get { return this.robotId; } }

        [XmlAttribute]
        public string RobotId
        {
            get { return this.robotId; }
            set { this.robotId = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Replaces the guid and lets the key map its own guids too; a null key is left for the Key
        /// getter to build from the new guid.
        /// </summary>
        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            guid = guidSubstitutor.GetSubstitution(this.guid);
            if (key != null)
                key.ApplyGuidSubstitution(guidSubstitutor);
        }

        /// <summary>
        /// Left empty because a robot holds no content IDs to remap.
        /// </summary>
        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
        }

        public Guid ParentFeatureId { get { return Guid.Empty; } }

        public string RoleTitle
        {
            get { return this.roleTitle; }
            set { this.roleTitle = value; }
        }

        public string EmailAddress
        {
            get { return this.emailAddress; }
            set { this.emailAddress = value; }
        }

        public string PhoneNumber
        {
            get { return this.phoneNumber; }
            set { this.phoneNumber = value; }
        }

        public bool InitiallyVisible
        {
            get { return this.initiallyVisible; }
            set { this.initiallyVisible = value; }
        }

        public override string ToString()
        {
            // Prefers the description and falls back to robotId when the description is null or
            // empty.
            if (!string.IsNullOrEmpty(this.description))
                return this.description;
            else
                return this.robotId;
        }

        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            return CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemCaption
        {
            get { return this.description; }
        }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            get
            {
                // With an email E and a phone P this gives "E    P" with four spaces; with only a
                // phone, the leading spaces are trimmed away, leaving P.
                if (string.IsNullOrEmpty(this.phoneNumber) && string.IsNullOrEmpty(this.emailAddress))
                    return "No contact details provided";
                string retVal = "";
                if (!string.IsNullOrEmpty(this.emailAddress))
                    retVal = string.Format("{0}", this.emailAddress);
                if (!string.IsNullOrEmpty(this.phoneNumber))
                    retVal = string.Format("{0}    {1}", retVal, this.phoneNumber);
                return retVal.Trim();
            }
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get { return "Robot"; }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            get { return string.Format("Robot: {0}\n{1}", this.robotId, this.description); }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get { return string.Format("{0}: {1}", this.robotId, this.description); }
        }

        string ICategorizableItem.CategorizableItemIndexKey
        {
            get { return this.robotId; }
        }

        /// <summary>
        /// Matches if the recipient equals the robot ID, the email address or the phone number by
        /// ordinal comparison; a null recipient matches any of these fields that is null.
        /// </summary>
        public bool IsMatch(string recipient)
        {
            return (recipient == this.RobotId) || (recipient == this.EmailAddress) || (recipient == this.PhoneNumber);
        }
    }
}
