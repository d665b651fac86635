/*
 * Holds a scenario location, made of a stable guid, a display name, an optional description and an
 * optional image content id, and presents it to library, category-list and scenario-feature code.
 * Every value constructor ends in the four-argument one, which builds a location key with no
 * parent from the guid. The copy constructor then puts back the source guid. Serialization goes
 * through Versioning and stores only the guid, name, description and image id, so the key is
 * rebuilt lazily by the Key getter, and old files without a guid get a fresh one. Equality
 * compares all four stored values, while the hash uses only the guid.
 */
using System;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class LocationSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Name given by the parameterless constructor until a real one is set.
        /// </summary>
        private const string NEW_LOCATION_NAME = "unknown";

        /// <summary>
        /// Identity of the location. Copies and clones keep it, Equals compares it, and it is the
        /// only input to GetHashCode. Only ApplyGuidSubstitution replaces it after construction.
        /// </summary>
        private Guid guid;

        /// <summary>
        /// DEPRECATED - present for backward compatibility
        /// USE GUID INSTEAD!
        /// </summary>
        private ScenarioElementKey key;

        private string name;
        private string description;

        /// <summary>
        /// Id of the location's image in content storage, or null when there is none. It is the
        /// only content id this type reports.
        /// </summary>
        private string imageContentId;

        public const string CATEGORY_NAME = "Locations";

        /// <summary>
        /// default constructor for serializing
        /// </summary>
        public LocationSummary()
            : this(NEW_LOCATION_NAME, "")
        {

        }

        /// <summary>
        /// Chains with a null image id, so UsedContentIds returns null for a location built this
        /// way.
        /// </summary>
        public LocationSummary(string name, string description)
            : this(name, description, null)
        {
        }

        /// <summary>
        /// Assigns a fresh guid, so two locations built from the same name and description are
        /// still unequal.
        /// </summary>
        public LocationSummary(string name, string description, string imageContentId)
            : this(Guid.NewGuid(), name, description, imageContentId)
        {
        }

        public LocationSummary(Guid guid, string name, string description, string imageContentId)
        {
            this.guid = guid;
            // The key starts with a null parent. The Key getter keeps the parent of any key
            // assigned later through the setter.
            key = ScenarioElementKey.CreateLocationKey(null, guid);
            this.name = name;
            this.description = description;
            this.imageContentId = imageContentId;
        }

        /// <summary>
        /// The chained constructor makes a new guid and key, and both are replaced below. This lets
        /// the copy keep the source identity and compare equal to it.
        /// </summary>
        public LocationSummary(LocationSummary location)
            : this(
                location.name,
                location.description,
                location.imageContentId)
        {
            guid = location.guid;
            // Rebuilt rather than shared, so the copy's key has a null parent even when the
            // source's key had one.
            key = ScenarioElementKey.CreateLocationKey(null, guid);
        }

        /// <summary>
        /// Returns the type itself, so every LocationSummary shares the same display key.
        /// </summary>
        public object GetKeyForDisplay()
        {
            return typeof(LocationSummary);
        }

        #region Serializing

        protected LocationSummary(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Versioning wraps the raw SerializationInfo. Guid.Empty is passed as the fallback for
            // the guid, and the check below treats that value as an old file.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(LocationSummary));

            guid = (Guid)info.GetValue("LocationSummary_guid", typeof(Guid), Guid.Empty);
            name = info.GetString("LocationSummary_name");
            description = info.GetString("LocationSummary_description");
            // The key is not read here. It stays null until the Key getter builds it.
            imageContentId = info.GetString("LocationSummary_imageContentId");

            // Handle old files without guids
            if (guid == Guid.Empty)
            {
                // A new guid is generated on each load of such a file, so two loads of the same
                // file give locations that are not equal.
                guid = Guid.NewGuid();
            }
        }

        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // The names written here must match those read by the deserialization constructor. The
            // key is not written; it is rebuilt from the guid on load.
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(LocationSummary));

            info.AddValue("LocationSummary_guid", guid);
            info.AddValue("LocationSummary_name", name);
            info.AddValue("LocationSummary_description", description);
            info.AddValue("LocationSummary_imageContentId", imageContentId);
        }

        #endregion

        #region Properties


        public Guid Guid { get { return guid; } }

        public ScenarioFeatureType FeatureType
        {
            get
            {
                return ScenarioFeatureType.Location;
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, when there is no image. An empty-string id is still
        /// returned as a single element, whereas GetAllUsedContentIds skips it.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> UsedContentIds
        {
            get
            {
                if (imageContentId == null)
                {
                    return null;
                }
                return new[] { imageContentId };
            }
        }

        /// <summary>
        /// Builds the key lazily after deserialization. When the key's UniqueId no longer matches
        /// the guid, for instance after a substitution, it rebuilds the key with the same Parent so
        /// the two agree again.
        /// </summary>
        public ScenarioElementKey Key
        {
            get
            {
                if (key == null)
                {
                    // create it automatically if we are loading an old file
                    key = ScenarioElementKey.CreateLocationKey(guid);
                }
                else if (key.UniqueId != guid)
                {
                    key = ScenarioElementKey.CreateLocationKey(key.Parent, guid);
                }
                return key;
            }
            set
            {
                // Stored as given, null included. A key whose UniqueId differs from the guid is
                // replaced on the next read.
                key = value;
            }
        }

        /// <summary>
        /// The library id is the name, so renaming a location changes its Id while its Guid stays
        /// the same.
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
            // The key is updated separately here. If the key is still null, the Key getter builds
            // it later from the substituted guid.
            guid = guidSubstitutor.GetSubstitution(guid);
            if (key != null)
            {
                key.ApplyGuidSubstitution(guidSubstitutor);
            }
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            // The guid's string form is passed along with the current image id, and the returned
            // id replaces imageContentId.
            imageContentId = contentIdSubstitutor.GetNewSubstitution(imageContentId, guid.ToString(), null);
        }

        /// <summary>
        /// Returns a new set on each call. The set is empty when the image id is null or empty.
        /// </summary>
        public Set<string> GetAllUsedContentIds()
        {
            Set<string> result = new Set<string>();
            if (!string.IsNullOrEmpty(imageContentId))
            {
                result.Include(imageContentId);
            }

            return result;
        }

        public string ImageContentId
        {
            get
            {
                return imageContentId;
            }
            set
            {
                imageContentId = value;
            }
        }

        #endregion

        #region IScenarioFeature

        public Guid ParentFeatureId
        {
            get
            {
                // we are a root-level object
                return Guid.Empty;
            }
        }

        #endregion


        #region ToString, equals, gethashcode methods

        /// <summary>
        /// Example: name Depot with description main store gives "Depot (main store)". A null or
        /// empty description gives just "Depot".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(description))
            {
                return string.Format("{0} ({1})", name, description);
            }
            else
            {
                return string.Format("{0}", name);
            }
        }



        /// <summary>
        /// Equal only to another LocationSummary with the same name, description, guid, and image
        /// id as judged by Scenario.ImportExportStringCompare. Because equal objects must share the
        /// guid, hashing by guid alone keeps them in the same bucket.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Reference comparison; this class declares no == operator.
            if (this == obj)
            {
                return true;
            }

            LocationSummary otherLocation = obj as LocationSummary;
            if (otherLocation == null)
            {
                return false;
            }

            if (!name.Equals(otherLocation.name))
            {
                return false;
            }
            if (!string.Equals(description, otherLocation.description))
            {
                return false;
            }

            if (!Scenario.ImportExportStringCompare(imageContentId, otherLocation.imageContentId))
            {
                return false;
            }

            if (otherLocation.guid != guid)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the guid, which the Name, Description and ImageContentId setters never touch.
        /// Edits made through them therefore leave the hash unchanged; only ApplyGuidSubstitution
        /// changes it.
        /// </summary>
        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        #endregion

        public object Clone()
        {
            // The copy constructor keeps the guid and every field Equals checks, so the clone
            // compares equal to this instance.
            return new LocationSummary(this);
        }

        public TrackReference CreateTrackReference()
        {
            // The track reference identifies the location by its current name and its guid.
            return new TrackReference(ScenarioEventZone.Location, name, guid);
        }

        #region ICategorizableItem methods

        /// <summary>
        /// Every location goes into the same category, whatever categoryStyle is.
        /// </summary>
        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            return CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get
            {
                return ("Location");
            }
        }

        string ICategorizableItem.CategorizableItemCaption
        {
            get
            {
                return name;
            }
        }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            get
            {
                return description;
            }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            get
            {
                // Example: Depot with description main store gives "Location: Depot", then "main
                // store" on a second line.
                return string.Format("Location: {0}\n{1}", name, description);
            }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get
            {
                return string.Format("{0}: {1}", name, description);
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
    }
}
