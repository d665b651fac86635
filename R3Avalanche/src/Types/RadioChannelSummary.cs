/*
 * Describes a radio channel by identifier, name and description, tied to a Guid that each instance
 * gets at creation and that is kept through cloning and serialization. The parameterless
 * constructor sets a marker identifier that IsNewItem tests for. Custom serialization writes the
 * Guid and the three strings through Versioning wrappers. The ScenarioElementKey is not written;
 * the Key getter rebuilds it on demand and also replaces any key whose UniqueId no longer matches
 * the Guid. Equality needs the same Guid, the same key object and equal strings, while the hash
 * uses only the Guid.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RadioChannelSummary : IRadioChannelInfo, ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, System.Runtime.Serialization.ISerializable
    {
        public const string CATEGORY_NAME = "Radio Channels";
        /// <summary>
        /// Marker identifier meaning "not yet named"; IsNewItem compares against it, so assigning a
        /// real Identifier turns IsNewItem false.
        /// </summary>
        private const string NEW_CHANNEL_IDENTIFIER = "--==--";
        Guid guid;
        ScenarioElementKey key;
        string identifier;
        string name;
        string description;

        public RadioChannelSummary()
            : this(NEW_CHANNEL_IDENTIFIER, null, null)
        {
        }

        /// <summary>
        /// Every instance built here gets a fresh Guid, so two channels with the same identifier
        /// are still distinct items.
        /// </summary>
        public RadioChannelSummary(string id, string name, string description)
        {
            this.guid = Guid.NewGuid();
            this.identifier = id;
            this.name = name;
            this.description = description;
        }
        
        /// <summary>
        /// De-serializing constructor for RadioChannelSummary.
        /// </summary>
        protected RadioChannelSummary(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RadioChannelSummary));
            {
                // Data written without a Guid reads as Guid.Empty and is then given a new one
                // below.
                guid = (Guid)info.GetValue("RadioChannelSummary_guid", typeof(Guid), Guid.Empty);
                identifier = info.GetString("RadioChannelSummary_identifier");
                name = info.GetString("RadioChannelSummary_name");
                description = info.GetString("RadioChannelSummary_description");

                // if it doesn't have a guid, then create a new one otherwise we could end up with several radio channels
                // with Guid.Empty as its guid which is going to be really hard to keep track of (channel id/descriptions
                // changing would all result in a new radio channel being created with lockup/activation persisting when
                // it shouldn't).
                if (guid == Guid.Empty)
                {
                    guid = Guid.NewGuid();
                }
            }
        } //RadioChannelSummary(...)


        /// <summary>
        /// Standard override that gets called when someone tries to serialize us.
        /// </summary>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Writes the same four keys the deserializing constructor reads. The key field is not
            // written, so after a round trip Key is rebuilt from the Guid without a parent.
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RadioChannelSummary));
            {
                info.AddValue("RadioChannelSummary_guid", guid);
                info.AddValue("RadioChannelSummary_identifier", identifier);
                info.AddValue("RadioChannelSummary_name", name);
                info.AddValue("RadioChannelSummary_description", description);
            }
        }//GetObjectData

        public bool IsNewItem
        {
            get { return this.identifier == NEW_CHANNEL_IDENTIFIER; }
        }

        public Guid Guid
        {
            get
            {
                return guid;
            }
        }

        public ScenarioFeatureType FeatureType
        {
            get { return ScenarioFeatureType.RadioChannel; }
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers must handle null.
        /// </summary>
        public IEnumerable<string> UsedContentIds
        {
            get { return null; }
        }

        public string Id
        {
            get { return identifier; }
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }


        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Replaces the Guid, then lets an existing key update itself. If the key's UniqueId still
        /// differs afterwards, the next Key read builds a fresh key.
        /// </summary>
        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            this.guid = guidSubstitutor.GetSubstitution(this.guid);
            if (this.key != null) this.key.ApplyGuidSubstitution(guidSubstitutor);
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            // No content Id's to substitute
        }

        public Guid ParentFeatureId
        {
            get { return Guid.Empty; }
        }

        public override string ToString()
        {
            return String.Format("{0} ({1})", this.name, this.identifier);
        }

        /// <summary>
        /// Returns the type itself, so every radio channel shares one display key.
        /// </summary>
        public object GetKeyForDisplay()
        {
            return typeof(RadioChannelSummary);
        }

        public ScenarioElementKey Key
        {
            get
            {
                // Three cases: no key yet builds a root key from the Guid; a key whose UniqueId
                // differs from the Guid, for example after a Guid substitution, is rebuilt under
                // the same Parent; otherwise the cached key is returned.
                if (this.key == null)
                {
                    // Create a new Key
                    this.key = ScenarioElementKey.CreateRadioChannelKey(this.guid);
                }
                else if (this.key.UniqueId != this.guid)
                {
                    // Create a new key with the same parent
                    this.key = ScenarioElementKey.CreateRadioChannelKey(this.key.Parent, this.guid);
                }
                return this.key;
            }
            set
            {
                // Stored as given; the Guid check happens on the next read.
                this.key = value;
            }
        }

        #region ICategorizableItem interface

        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            return CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemCaption
        {
            get
            {
                return CATEGORY_NAME;
            }
        }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            // With name "Alpha", identifier "7" and description "Main net", this gives "Alpha
            // (7)", a newline, then "Main net".
            get { return String.Format("{0} ({1})" + Environment.NewLine + "{2}", this.name, this.identifier, this.description); }
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get
            {
                return "RadioChannel";
            }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            get { return String.Format("Channel {0}, {1}" + Environment.NewLine + "{2}", this.identifier, this.name, this.description); }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get { return String.Format("{0} ({1})" + Environment.NewLine + "{2}", this.name, this.identifier, this.description); }
        }

        /// <summary>
        /// Index lookups key on the channel identifier, not on the Guid.
        /// </summary>
        string ICategorizableItem.CategorizableItemIndexKey
        {
            get
            {
                return this.identifier;
            }
        }

        #endregion

        #region ICloneable interface

        /// <summary>
        /// The clone keeps the same Guid and the same key object, so it compares equal to the
        /// original until either one is changed.
        /// </summary>
        public object Clone()
        {
            RadioChannelSummary clone = new RadioChannelSummary(this.identifier, this.name, this.description);
            clone.guid = this.guid;
            clone.Key = this.key;
            return clone;
        }

        public override bool Equals(object obj)
        {
            RadioChannelSummary other = obj as RadioChannelSummary;

            if (other == null)
                return false;

            if (other.guid != this.guid)
                return false;

            // Keys are compared by reference: two equal-looking but separate key objects make the
            // channels unequal, while two null keys match.
            if (!ReferenceEquals(other.key, this.key))
                return false;

            if (other.identifier != this.identifier)
                return false;

            if (other.name != this.name)
                return false;

            if (other.description != this.description)
                return false;

            return true;
        }

        /// <summary>
        /// Uses only the Guid, which equal instances share. Editing name, identifier or description
        /// never changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        #endregion
    }
}
