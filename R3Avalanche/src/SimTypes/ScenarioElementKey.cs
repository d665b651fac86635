/*
 * Names an element of a scenario by a kind and a Guid, chained through parent keys up to a
 * scenario key, the only kind that holds a ScenarioKey. Keys are built through the static Create
 * methods or by copying, so a key's kind stays fixed, and its Guid changes only through
 * ApplyGuidSubstitution. Equality compares the kind, the Guid, the stored ScenarioKey and the
 * whole parent chain.
 */
using System;
using ProtoBuf;
using R3.Avalanche.Types;

namespace R3.Avalanche.SimTypes
{
    /// <summary>
    /// Identifies one element of a scenario by its kind and Guid, under the key of the element
    /// that holds it. Only a scenario key carries the ScenarioKey; any other key reads it from its
    /// parents.
    /// </summary>
    [Serializable]
    [ProtoContract]
    public class ScenarioElementKey
    {
        /// <summary>
        /// A single shared instance with the Invalid kind and no parent; compare against it with
        /// Equals or by reference.
        /// </summary>
        public static readonly ScenarioElementKey NullKey = new ScenarioElementKey(ScenarioElementKeyTypes.Invalid, null, Guid.Empty);

        /// <summary>
        /// Protobuf tags 1 to 4 define the wire format, and renumbering them stops stored or sent
        /// keys from being read back. The parent is serialized as a nested key, so the whole chain
        /// travels with each key.
        /// </summary>
        [ProtoMember(1)]
        private ScenarioElementKeyTypes elementType;
        [ProtoMember(2)]
        private ScenarioElementKey parent;
        [ProtoMember(3)]
        private Guid uniqueId;
        [ProtoMember(4)]
        private ScenarioKey scenarioKey;

        private ScenarioElementKey() // for protobuf
        {
        }

        private ScenarioElementKey(ScenarioElementKeyTypes elementType, ScenarioElementKey parent, Guid uniqueId)
        {
            this.elementType = elementType;
            this.parent = parent;
            this.uniqueId = uniqueId;
        }

        public ScenarioElementKeyTypes ElementType { get { return elementType; } }

        public Guid UniqueId { get { return uniqueId; } }

        public ScenarioElementKey Parent { get { return parent; } }

        public ScenarioKey ScenarioKey
        {
            get
            {
                // A scenario key answers from its own field, and any other key asks its parent,
                // recursing up the chain. A chain with no scenario key at its top gives a new
                // default ScenarioKey; Role under Location under Scenario S gives S after two
                // steps.
                if (elementType == ScenarioElementKeyTypes.Scenario) return scenarioKey;
                return parent != null ? parent.ScenarioKey : new ScenarioKey();
            }
        }

        public static ScenarioElementKey CreateScenarioKey(ScenarioKey scenarioKey)
        {
            return new ScenarioElementKey(ScenarioElementKeyTypes.Scenario, null, Guid.Empty) { scenarioKey = scenarioKey };
        }

        /// <summary>
        /// The overloads without a parent make a top-level key, whose ScenarioKey therefore reads
        /// as the default.
        /// </summary>
        public static ScenarioElementKey CreateLocationKey(Guid id) { return CreateLocationKey(null, id); }
        public static ScenarioElementKey CreateLocationKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Location, parent, id); }
        public static ScenarioElementKey CreateRoleKey(Guid id) { return CreateRoleKey(null, id); }
        public static ScenarioElementKey CreateRoleKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Role, parent, id); }
        public static ScenarioElementKey CreateRobotKey(Guid id) { return CreateRobotKey(null, id); }
        public static ScenarioElementKey CreateRobotKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Robot, parent, id); }
        public static ScenarioElementKey CreateSimVarKey(Guid id) { return CreateSimVarKey(null, id); }
        public static ScenarioElementKey CreateSimVarKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.SimVar, parent, id); }
        public static ScenarioElementKey CreateRadioChannelKey(Guid id) { return CreateRadioChannelKey(null, id); }
        public static ScenarioElementKey CreateRadioChannelKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.RadioChannel, parent, id); }
        public static ScenarioElementKey CreateRegionKey(Guid id) { return CreateRegionKey(null, id); }
        public static ScenarioElementKey CreateRegionKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Region, parent, id); }
        public static ScenarioElementKey CreateEventKey(Guid id) { return CreateEventKey(null, id); }
        public static ScenarioElementKey CreateEventKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Event, parent, id); }
        public static ScenarioElementKey CreateScriptKey(Guid id) { return CreateScriptKey(null, id); }
        public static ScenarioElementKey CreateScriptKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Script, parent, id); }
        public static ScenarioElementKey CreateProcedureDocumentKey(Guid id) { return CreateProcedureDocumentKey(null, id); }
        public static ScenarioElementKey CreateProcedureDocumentKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.ProcedureDocument, parent, id); }
        public static ScenarioElementKey CreateConditionKey(Guid id) { return CreateConditionKey(null, id); }
        public static ScenarioElementKey CreateConditionKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.Condition, parent, id); }
        public static ScenarioElementKey CreateWhiteboardImageKey(Guid id) { return CreateWhiteboardImageKey(null, id); }
        public static ScenarioElementKey CreateWhiteboardImageKey(ScenarioElementKey parent, Guid id) { return new ScenarioElementKey(ScenarioElementKeyTypes.WhiteboardImage, parent, id); }

        public ScenarioElementKey Clone()
        {
            // The copy is a new object for this key but shares the same parent instance, so later
            // changes to that parent show through both.
            return CopyWithNewParent(parent, this);
        }

        /// <summary>
        /// The same element under another parent. A null key gives null.
        /// </summary>
        public static ScenarioElementKey CopyWithNewParent(ScenarioElementKey parent, ScenarioElementKey key)
        {
            if (key == null) return null;
            // Kind, Guid and stored ScenarioKey are copied, and only the parent is replaced, with
            // the given parent used as is, even when it is null.
            return new ScenarioElementKey(key.elementType, parent, key.uniqueId) { scenarioKey = key.scenarioKey };
        }

        /// <summary>
        /// Gives this key the new Guid of its element. The parent is left to the re-parenting that
        /// the holder does.
        /// </summary>
        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // The Guid feeds GetHashCode, so a key held in a hashed set or dictionary must be
            // removed before this call and added back after it. Children that share this key as
            // their parent see the new Guid too.
            uniqueId = guidSubstitutor.GetSubstitution(uniqueId);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ScenarioElementKey;
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equals(parent, other.parent) calls this override on the parents, so the comparison
            // walks both chains to their tops, and two null parents count as equal.
            return elementType == other.elementType && uniqueId == other.uniqueId && scenarioKey == other.scenarioKey
                && Equals(parent, other.parent);
        }

        public override int GetHashCode()
        {
            // Only kind and Guid are hashed, so equal keys always hash alike. Keys that differ
            // only in parent or ScenarioKey collide and are told apart by Equals, and all scenario
            // keys share one Guid, so they all hash alike.
            return ((int)elementType * 397) ^ uniqueId.GetHashCode();
        }

        public override string ToString()
        {
            // Each level prints its own part after its parent's, so Role R under Location L under
            // Scenario S reads Scenario S/Location L/Role R.
            string own = elementType == ScenarioElementKeyTypes.Scenario ? "Scenario " + scenarioKey : elementType + " " + uniqueId;
            return parent != null ? parent + "/" + own : own;
        }
    }
}
