/*
 * Describes a simulation variable: name, value type, caption, description, default value, a config
 * dictionary, and the locations where its value is visible, with useVisibleLocations deciding
 * whether that list applies. Constructors copy the config dictionary and location array they are
 * given and replace null with empty ones, while the property setters store references as given.
 * Serialization goes through Versioning. The key is not stored, and the Key getter rebuilds it
 * from the guid. Equality compares every stored value, config and locations included, while the
 * hash uses only the guid.
 */
using System;
using System.Collections.Generic;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class SimVarSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, System.Runtime.Serialization.ISerializable
    {
        private const string NEW_SIM_VAR_NAME = "unknown";

        /// <summary>
        /// Identity kept by Clone and the only input to GetHashCode.
        /// </summary>
        private Guid guid;
        private ScenarioElementKey key;
        private string name;
        private SimVarType type;
        private string caption;
        private string description;
        /// <summary>
        /// Compared with object.Equals, so boxed values with equal contents match.
        /// </summary>
        private object defaultValue;
        /// <summary>
        /// Settings for this variable. Constructors keep their own shallow copy, so adding or
        /// removing entries in the caller's dictionary does not reach it, though the values
        /// themselves are shared.
        /// </summary>
        private Dictionary<string, object> config;

        /// <summary>
        /// No visible locations selected does not mean EMPTY. It
        /// means that the whole world can see the value.
        /// </summary>
        private string[] visibleLocations;

        /// <summary>
        /// Decides whether visibleLocations applies at all. It defaults to true in the shorter
        /// constructors and for files that lack the flag.
        /// </summary>
        private bool useVisibleLocations;

        public const string CATEGORY_NAME = "Variables";



        #region IScenarioFeature

        public ScenarioFeatureType FeatureType
        {
            get
            {
                return ScenarioFeatureType.Variable;
            }
        }

        public System.Collections.Generic.IEnumerable<string> UsedContentIds
        {
            get
            {
                // Variables reference no content, which ApplyContentIdSubstitution also reflects.
                return null;
            }
        }

        #endregion

        #region Ctors
        /// <summary>
        /// default constructor for serializing
        /// </summary>
        public SimVarSummary() : this(NEW_SIM_VAR_NAME, SimVarType.Boolean, "", "", false) { }

        /// <summary>
        /// Passes null config and locations, which the main constructor turns into an empty
        /// dictionary and array. useVisibleLocations is set to true by the seven-argument overload.
        /// </summary>
        public SimVarSummary(string name, SimVarType type, string caption, string description, object defaultValue)
            : this(name, type, caption, description, defaultValue, null, null) { }

        /// <summary>
        /// Used by Clone. The source's config and locations pass through the main constructor, so
        /// the clone gets its own copies. The guid and key that constructor generates are then
        /// replaced with the source guid and a parentless key.
        /// </summary>
        private SimVarSummary(SimVarSummary reference)
            : this(reference.name, reference.type, reference.caption, reference.description, reference.defaultValue, reference.config, reference.visibleLocations, reference.useVisibleLocations)
        {
            guid = reference.guid;
            key = ScenarioElementKey.CreateSimVarKey(guid);
        }

        /// <summary>
        /// useVisibleLocations is set to true.
        /// </summary>
        public SimVarSummary(string name, SimVarType type, string caption, string description, object defaultValue, Dictionary<string, object> config, string[] visibleLocations)
            : this(name, type, caption, description, defaultValue, config, visibleLocations, true) { }

        public SimVarSummary(string name, SimVarType type, string caption, string description, object defaultValue, Dictionary<string, object> config, string[] visibleLocations, bool useVisibleLocations)
        {
            // Each construction makes a new identity; only the copy constructor overrides it.
            guid = Guid.NewGuid();
            key = ScenarioElementKey.CreateSimVarKey(guid);
            this.name = name;
            this.type = type;
            this.caption = caption;
            this.description = description;
            this.defaultValue = defaultValue;
            // A new dictionary, so this summary never holds the caller's instance.
            this.config = new Dictionary<string,object>(config ?? new Dictionary<string, object>());
            // An empty array is stored when none is given, never null. The sub-caption then takes
            // its Visible in locations branch rather than the Not visible one.
            this.visibleLocations = new List<string>(visibleLocations ?? new string[0]).ToArray();
            this.useVisibleLocations = useVisibleLocations;
        } 
        #endregion

        public object GetKeyForDisplay()
        {
            return typeof(SimVarSummary);
        }

        #region Serializing

        protected SimVarSummary(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Type, default value, config and locations are read without fallbacks; only the guid
            // and useVisibleLocations have defaults. Config and locations are kept exactly as
            // read, without the copying the constructors do, and may be null if null was written.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(SimVarSummary));

            guid = (Guid)info.GetValue("SimVarSummary_guid", typeof(Guid), Guid.Empty);

            name = info.GetString("SimVarSummary_name");
            type = (SimVarType)info.GetValue("SimVarSummary_type", typeof(SimVarType));
            caption = info.GetString("SimVarSummary_caption");
            description = info.GetString("SimVarSummary_description");
            defaultValue = info.GetValue("SimVarSummary_defaultValue", typeof(object));
            config = (Dictionary<string, object>)info.GetValue("SimVarSummary_config", typeof(Dictionary<string, object>));
            visibleLocations = (string[])info.GetValue("SimVarSummary_visibleLocations", typeof(string[]));

            // Files without this flag are treated as using their location list.
            useVisibleLocations = info.GetBoolean("SimVarSummary_useVisibleLocations", true);

            // Handle old files without guids
            if (guid == Guid.Empty)
            {
                // A new guid is generated on each load of such a file, so two loads of it give
                // variables that are not equal.
                guid = Guid.NewGuid();
            }
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // The names written here must match those read by the deserialization constructor. The
            // key is not written.
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(SimVarSummary));

            info.AddValue("SimVarSummary_guid", guid);

            info.AddValue("SimVarSummary_name", name);
            info.AddValue("SimVarSummary_type", type);
            info.AddValue("SimVarSummary_caption", caption);
            info.AddValue("SimVarSummary_description", description);
            info.AddValue("SimVarSummary_defaultValue", defaultValue);
            info.AddValue("SimVarSummary_config", config);
            info.AddValue("SimVarSummary_visibleLocations", visibleLocations);
            info.AddValue("SimVarSummary_useVisibleLocations", useVisibleLocations);
        }

        #endregion

        #region Properties

        public Guid Guid { get { return guid; } }

        /// <summary>
        /// Created from the guid when null. When UniqueId no longer matches the guid, it is
        /// recreated with the old key's Parent.
        /// </summary>
        public ScenarioElementKey Key
        {
            get
            {
                if (key == null)
                {
                    key = ScenarioElementKey.CreateSimVarKey(guid);
                }
                else if (key.UniqueId != guid)
                {
                    key = ScenarioElementKey.CreateSimVarKey(key.Parent, guid);
                }
                return key;
            }
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// The variable name doubles as the library id.
        /// </summary>
        public string Id
        {
            get
            {
                return name;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public SimVarType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // Only the guid and key change. Visible locations are held as strings and are left as
            // they are.
            guid = guidSubstitutor.GetSubstitution(guid);
            if (key != null)
            {
                key.ApplyGuidSubstitution(guidSubstitutor);
            }
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            // has no content ids
        }

        #region IScenarioFeature Interface

        public Guid ParentFeatureId
        {
            get
            {
                // we are a root-level object
                return Guid.Empty;
            }
        }

        #endregion


        public object DefaultValue { get { return defaultValue; } set { defaultValue = value; } }

        /// <summary>
        /// The setters store the given reference, null included, with no copy, unlike the
        /// constructors. Equals and the sub-caption read whatever is stored.
        /// </summary>
        public Dictionary<string, object> Config { get { return config; } set { config = value; } }

        /// <summary>
        /// Stored as given, so the caller and this summary then share the same array.
        /// </summary>
        public string[] VisibleLocations { get { return visibleLocations; } set { visibleLocations = value; } }

        /// <summary>
        /// No visible locations selected does not mean EMPTY. It
        /// means that the whole world can see the value.
        /// UseVisibleLocations property tells whether the locations variable should be used or ignored.
        /// </summary>
        public bool UseVisibleLocations { get { return useVisibleLocations; } set { useVisibleLocations = value; } }
        #endregion

        #region ICategorizableItem methods

        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            // Every variable goes into the same category, whatever categoryStyle is.
            return CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemCaption
        {
            get
            {
                // Example: a Boolean variable named alarm with caption Alarm On gives "Boolean
                // Variable 'alarm' (Alarm On)". When the caption equals the name, the parenthesis
                // is left off. ToString returns this same text.
                string result = string.Format("{0} Variable \'{1}\'", type, name);
                if (caption != name)
                {
                    result += string.Format(" ({0})", caption);
                }
                return result;
            }
        }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            get
            {
                // Lines are joined by Utilities.StringListToMultilineString: the description when
                // it is not empty, then the default value, then the location line.
                var components = new List<string>();

                if (!string.IsNullOrEmpty(description))
                {
                    components.Add(description);
                }

                components.Add(string.Format("Default Value: {0}", defaultValue));

                // Only a null array gives the Not visible line; an empty array, as the
                // constructors produce, takes this branch. useVisibleLocations is not checked
                // here.
                if (visibleLocations != null)
                {
                    components.Add(string.Format("Visible in locations: {0}", Utilities.StringArrayToCommaSeparatedString(visibleLocations)));
                }
                else
                {
                    components.Add("Not visible in any locations");
                }

                return Utilities.StringListToMultilineString(components);
            }
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get
            {
                return "Variable";
            }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            get
            {
                return string.Format("Variable Name: {0}\nType: {1}\nDescription: {2}", name, type, description);
            }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get
            {
                return string.Format("Variable Name: {0}, Type: {1}, Description: {2}", name, type, description);
            }
        }

        string ICategorizableItem.CategorizableItemIndexKey
        {
            get
            {
                return name;
            }
        }

        #endregion ICategorizableItem methods

        #region ToString, equals, gethashcode methods

        /// <summary>
        /// Requires a SimVarSummary with equal name, caption, description, guid, type and default
        /// value. Config must be equal under StructureUtils.IsDictionaryEquals, locations under
        /// Utilities.IsArrayEqual, and the useVisibleLocations flag must match. Each mismatch
        /// returns at once.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            // as accepts derived types too, so a subclass instance can compare equal.
            SimVarSummary otherSimVar = obj as SimVarSummary;
            if (otherSimVar == null)
            {
                return false;
            }

            if (!name.Equals(otherSimVar.name))
            {
                return false;
            }
            if (!caption.Equals(otherSimVar.caption))
            {
                return false;
            }
            if (!description.Equals(otherSimVar.description))
            {
                return false;
            }


            if (otherSimVar.guid != guid)
            {
                return false;
            }

            if (otherSimVar.type != type)
            {
                return false;
            }
            if (!Equals(defaultValue, otherSimVar.defaultValue))
            {
                return false;
            }
            if (!StructureUtils.IsDictionaryEquals(config, otherSimVar.config))
            {
                return false;
            }

            if (!Utilities.IsArrayEqual(visibleLocations, otherSimVar.visibleLocations))
            {
                return false;
            }

            if (useVisibleLocations != otherSimVar.useVisibleLocations)
            {
                return false;
            }
            
            return true;
        }

        public override int GetHashCode()
        {
            // Guid only, which fits Equals because equal objects share a guid. Edits to other
            // fields leave the hash unchanged.
            return guid.GetHashCode();
        }

        #endregion

        #region IGuiEditableItem

        public object Clone()
        {

            // Same guid and values, but with its own config dictionary and location array, so
            // adding or removing entries in the clone leaves the source untouched.
            return new SimVarSummary(this);

        }

        #endregion IGuiEditableItem
        public override string ToString()
        {
            // Reuses the categorized caption, so the list and ToString show the same text.
            return ((ICategorizableItem)this).CategorizableItemCaption;
        }
    }
}
