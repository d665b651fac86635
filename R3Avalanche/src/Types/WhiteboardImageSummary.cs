/*
 * Describes one image that a scenario makes available to whiteboards: a guid identity, the content
 * id of the image data, a size factor and a display name. It serves as a library item, an entry in
 * categorized lists and a scenario feature. It is stored through custom ISerializable code, where
 * the field names written in GetObjectData must match the ones read by the protected constructor.
 * Guid and content-id substitution rewrite its identity and its content reference, and the Key
 * getter keeps the element key's unique id in step with the guid.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using R3.Avalanche.SimTypes;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class WhiteboardImageSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem,  IGuiViewableItem, IScenarioFeature, ICloneable, ISerializable
    {
        /// <summary>
        /// Identity of the summary; it drives Key, equality, the hash code and the category index
        /// key.
        /// </summary>
        private Guid guid;
        private ScenarioElementKey key;
        private string imageContentId;
		public const string CATEGORY_NAME = "Whiteboard Images";

        #region Constructors
        public WhiteboardImageSummary()
            : this("")
        {
        }

        /// <summary>
        /// The copy keeps the guid, content id, size factor and display name. It builds a fresh key
        /// with a null parent rather than reusing the source's key.
        /// </summary>
        public WhiteboardImageSummary(WhiteboardImageSummary imageSummary)
            : this(imageSummary.imageContentId)
        {
            guid = imageSummary.guid;
            key = ScenarioElementKey.CreateWhiteboardImageKey(null, guid);
            sizeFactor = imageSummary.sizeFactor;
            displayName = imageSummary.displayName;
        }

        public WhiteboardImageSummary(string imageContentId)
            : this(Guid.NewGuid(), imageContentId)
        {
        }
        #region Storage attributes
        private double sizeFactor = 1.0;
        private string displayName = string.Empty;
        #endregion Storage attributes
        

        /// <summary>
        /// The default, content-id and copy constructors all chain down to this one, so each starts
        /// with a key built from the guid.
        /// </summary>
        public WhiteboardImageSummary(Guid guid, string imageContentId)
        {
            this.guid = guid;
            key = ScenarioElementKey.CreateWhiteboardImageKey(null, guid);
            this.imageContentId = imageContentId;
        }
        #endregion

        /// <summary>
        /// Called when deserializing a WhiteboardImageSummary object.
        /// </summary>
        protected WhiteboardImageSummary(SerializationInfo original_info, StreamingContext context)
        {
            // The reads that take a default let data missing a field fall back to Guid.Empty, 1.0
            // or an empty name.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(LocationSummary));

            guid = (Guid)info.GetValue("WhiteboardImageSummary_guid", typeof(Guid), Guid.Empty);
            imageContentId = info.GetString("WhiteboardImageSummary_imageContentId");
            // The size factor is stored under this key name, matching GetObjectData; renaming
            // either side stops saved data from being read back.
            sizeFactor = info.GetDouble("WhiteboardImageSummary_isDisplayFullScreen", 1.0);
            displayName = info.GetString("WhiteboardImageSummary_displayName", string.Empty);
            // A missing or empty guid gets a new random one, so the summary still has an identity.
            // The key field stays null here and is built on the first Key access.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
            }
        }


        #region ISerializable Members
        /// <summary>
        /// Called when serializing a WhiteboardImageSummary object.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
			ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(LocationSummary));
            info.AddValue("WhiteboardImageSummary_guid", guid);
            info.AddValue("WhiteboardImageSummary_imageContentId", imageContentId);
            info.AddValue("WhiteboardImageSummary_isDisplayFullScreen", sizeFactor);
            info.AddValue("WhiteboardImageSummary_displayName", displayName);
        }
        #endregion

        public Guid Guid => guid;

        public ScenarioFeatureType FeatureType => ScenarioFeatureType.WhiteboardImage;

        /// <summary>
        /// Yields one content id, or null when none is set. GetAllUsedContentIds instead returns an
        /// empty set for a null or empty id.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> UsedContentIds => imageContentId != null ? new string[] { imageContentId } : null;

        /// <summary>
        /// Returns Key for this WhiteboardImageSummary.
        /// </summary>
        public ScenarioElementKey Key
        {
            get
            {
                // A null key is created from the guid alone. A key whose unique id no longer
                // matches the guid, for example after the guid was substituted, is rebuilt with
                // its parent kept.
                if (key == null)
                {
                    key = ScenarioElementKey.CreateWhiteboardImageKey(guid);
                }
                else if (key.UniqueId != guid)
                {
                    key = ScenarioElementKey.CreateWhiteboardImageKey(key.Parent, guid);
                }
                return key;
            }
            set 
            {
                key = value; 
            }
        }

        /// <summary>
        /// Returns the content id of the image
        /// </summary>
        public string Id => imageContentId;

        /// <summary>
        /// Returns Description for this.
        /// </summary>
        public string Description => "Whiteboard Image";

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // The guid and an existing key go through the same substitutor. If they still differ
            // afterwards, the Key getter rebuilds the key; a null key is left for the getter to
            // create.
            guid = guidSubstitutor.GetSubstitution(guid);
            if (key != null)
            {
                key.ApplyGuidSubstitution(guidSubstitutor);
            }
        }

        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            imageContentId = contentIdSubstitutor.GetNewSubstitution(imageContentId, guid.ToString(), null);
        }

        public Guid ParentFeatureId => Guid.Empty;

        public Set<string> GetAllUsedContentIds()
        {
            Set<string> usedContentIds = new Set<string>();
            if (!string.IsNullOrEmpty(imageContentId))
            {
                usedContentIds.Include(imageContentId);
            }
            return usedContentIds;
        }

        #region storage attributes

        public string ImageContentId{get{ return imageContentId;} set{ imageContentId = value;}}

        public double SizeFactor { get {return sizeFactor;} set { sizeFactor = value;} }
        public string DisplayName { get {return displayName;} set { displayName = value;} }

        #endregion


        public object GetKeyForDisplay()
        {
            return typeof(WhiteboardImageSummary);
        }

        public override string ToString()
        {
            return "Whiteboard Image";
        }

        /// <summary>
        /// Two summaries are equal when their content ids match under
        /// Scenario.ImportExportStringCompare and their guids are equal; size factor and display
        /// name are ignored. GetHashCode uses the guid alone, which stays consistent because equal
        /// summaries share a guid.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            WhiteboardImageSummary rhs = obj as WhiteboardImageSummary;
            if (rhs == null)
                return false;

            if (!Scenario.ImportExportStringCompare(imageContentId, rhs.imageContentId))
                return false;

            if (rhs.guid != guid)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode();
        }

        public object Clone()
        {
            return new WhiteboardImageSummary(this);
        }

        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            return WhiteboardImageSummary.CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemIconKey => "WhiteboardImage";
		
		string ICategorizableItem.CategorizableItemCaption {
			get {
				// An empty display name shows as "Image", both here and in the full description.
				return string.IsNullOrEmpty(DisplayName) ? "Image" : DisplayName;
			}
		}

		string ICategorizableItem.CategorizableItemSubCaption => "";

		string ICategorizableItem.CategorizableItemTooltip {
			get {
				return string.Format("Whiteboard Image - this will be available as one of the images that can be placed on your whiteboards");
			}
		}

		string ICategorizableItem.CategorizableItemFullDescription {
			get {
                return string.IsNullOrEmpty(DisplayName) ? "Image" : DisplayName;
            }
		}

        string ICategorizableItem.CategorizableItemIndexKey => guid.ToString();
	}
}
