/*
 * Describes a procedure document attached to a scenario by name, URL and description, and
 * identifies it by a Guid from which a ScenarioElementKey is derived. It presents itself to
 * category listings, editing and search through several interfaces. Custom versioned serialization
 * stores the Guid but not the key, which the Key getter rebuilds lazily. A clone keeps the same
 * Guid. Equality compares name, description, URL and Guid, while the hash uses the Guid alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using R3.Avalanche.Utils;
using R3.Avalanche.SimTypes;
namespace R3.Avalanche.Types
{
    /// <summary>
    /// A procedure document associated with a scenario phase.
    /// </summary>
    [Serializable]
    public class ProcedureDocumentSummary : ILibraryStorableItem, ICategorizableItem, IGuiEditableItem, IGuiViewableItem, IScenarioFeature, ICloneable, ISerializable
    {
        /// <summary>
        /// Placeholder name that IsNewItem checks for; the parameterless constructor passes the
        /// same literal.
        /// </summary>
        const string NEW_PROCEDURE_DOCUMENT_TITLE = "unknown";
        public const string CATEGORY_NAME = "Procedure Documents";

        #region ICategorizableItem Members

        string ICategorizableItem.GetCategory(string categoryStyle)
        {
            return CATEGORY_NAME;
        }

        string ICategorizableItem.CategorizableItemCaption
        {
            get { return documentName; }
        }

        string ICategorizableItem.CategorizableItemSubCaption
        {
            get
            {
                string primary_info = string.Format("URL: {0}",
                    (string.IsNullOrEmpty(documentUrl) ? "<none>" : this.documentUrl));

                if (string.IsNullOrEmpty(description == null ? "" : description.Trim()))
                    return primary_info;

                return string.Format("{0}\n{1}", description, primary_info);
            }
        }

        string ICategorizableItem.CategorizableItemIconKey
        {
            get { return "ProcedureDocument"; }
        }

        string ICategorizableItem.CategorizableItemTooltip
        {
            // A null description is formatted as an empty string, so the tooltip still renders.
            get { return string.Format("Procedure Document: {0}\n{1}", documentName, description); }
        }

        string ICategorizableItem.CategorizableItemFullDescription
        {
            get { return string.Format("{0}: {1}", documentName, description); }
        }

        string ICategorizableItem.CategorizableItemIndexKey
        {
            get { return documentName; }
        }

        #endregion
        

        /// <summary>
        /// Identity shared with clones and kept through serialization; GetHashCode depends on it.
        /// </summary>
        private Guid guid;
        /// <summary>
        /// Not serialized: after deserialization this is null until the Key getter builds it.
        /// </summary>
        [NonSerialized]
        private ScenarioElementKey key;
        private string documentName;
        private string documentUrl;
        private string description;

        /// <summary>
        /// Uses the placeholder name, so IsNewItem is true for instances made this way.
        /// </summary>
        public ProcedureDocumentSummary() : this("unknown", "", "")
        {
        }

        public ProcedureDocumentSummary(string documentName, string documentUrl, string description)
        {
            // Each new instance gets a fresh Guid and a key derived from it.
            guid = Guid.NewGuid();
            key = ScenarioElementKey.CreateProcedureDocumentKey(guid);
            this.documentName = documentName;
            this.documentUrl = documentUrl;
            this.description = description;
        }

        /// <summary>
        /// Deep copy constructor
        /// </summary>
        /// <remarks>Does not exist as a public contructor on purpose.</remarks>
        private ProcedureDocumentSummary(ProcedureDocumentSummary reference)
            : this(reference.documentName, reference.documentUrl, reference.description)
        {
            // Overwrites the fresh Guid and key made by the chained constructor, so the clone
            // shares the source's identity. The key is created anew from the Guid rather than
            // copied.
            this.guid = reference.guid;
            this.key = ScenarioElementKey.CreateProcedureDocumentKey(guid);
        }

        #region ISerializable members

        protected ProcedureDocumentSummary(SerializationInfo original_info, StreamingContext context)
        {
            // Field names carry a type prefix and must match those written in GetObjectData.
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ProcedureDocumentSummary));
            this.guid = (Guid)info.GetValue("ProcedureDocumentSummary_guid", typeof(Guid), Guid.Empty);
            this.documentName = info.GetString("ProcedureDocumentSummary_documentName");
            this.documentUrl = info.GetString("ProcedureDocumentSummary_documentUrl");
            this.description = info.GetString("ProcedureDocumentSummary_description");
            // A Guid read as Guid.Empty, including the supplied default, is replaced with a new
            // one. Such a record therefore gets a different identity each time it is deserialized.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Writes the four fields under the names the deserialization constructor reads back; the
        /// key is deliberately not written.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ProcedureDocumentSummary));
            info.AddValue("ProcedureDocumentSummary_guid", this.guid);
            info.AddValue("ProcedureDocumentSummary_documentName", this.documentName);
            info.AddValue("ProcedureDocumentSummary_documentUrl", this.documentUrl);
            info.AddValue("ProcedureDocumentSummary_description", this.description);
        }

        #endregion

		public object GetKeyForDisplay() { return typeof(ProcedureDocumentSummary); }

        public Guid Guid
        {
            get
            {
                return guid;
            }
        }
        /// <summary>
        /// Returns null rather than an empty sequence, so callers that iterate it need a null
        /// check.
        /// </summary>
        public IEnumerable<string> UsedContentIds
        {
            get
            {
                return null;
            }
        }

        public ScenarioElementKey Key
        {
            get
            {
                // Builds the key lazily. If the key's UniqueId no longer matches guid, it rebuilds
                // the key and keeps its Parent.
                if (this.key == null)
                {
                    this.key = ScenarioElementKey.CreateProcedureDocumentKey(guid);
                }
                else if (this.key.UniqueId != this.guid)
                {
                    this.key = ScenarioElementKey.CreateProcedureDocumentKey(key.Parent, guid);
                }

                return key;
            }
            set
            {
                // A key set here is still replaced by the getter when its UniqueId differs from
                // guid.
                key = value;
            }
        }

        /// <summary>
        /// Specifies if this procedure needs its name manually edited by the user.
        /// </summary>
        public bool IsNewItem
        {
            get { return documentName == NEW_PROCEDURE_DOCUMENT_TITLE; }
        }

        /// <summary>
        /// Gets the id for this contactable item (it's unique name).
        /// </summary>
        public string Id
        {
            // Returns the raw name, which may be null, whereas DocumentName turns null into an
            // empty string.
            get { return documentName; }
        }

        public string DocumentName
        {
            // A null name reads as an empty string only here; Id, ToString and the category
            // captions return it unchanged.
            get { return (documentName == null) ? "" : documentName; }
            set { documentName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public void ApplyGuidSubstitution(GuidSubstitutor guidSubstitutor)
        {
            // Substitutes the Guid, and lets an existing key substitute its own ids. With no key,
            // the getter later builds one from the new Guid.
            this.guid = guidSubstitutor.GetSubstitution(this.guid);
            if (key != null)
            {
                this.key.ApplyGuidSubstitution(guidSubstitutor);
            }
        }

        public ScenarioFeatureType FeatureType
        {
            get { return ScenarioFeatureType.ProcedureDocument; }
        }
        
        public void ApplyContentIdSubstitution(ContentIdSubstitutor contentIdSubstitutor)
        {
            //the procedure document doesnt have content ids
        }

        public string DocumentUrl
        {
            get { return documentUrl; }
            set { documentUrl = value; }
        }


        public Guid ParentFeatureId
        {
            get { return Guid.Empty; }
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            ProcedureDocumentSummary reference = obj as ProcedureDocumentSummary;
            if (reference == null)
            {
                return false;
            }

            // Uses ordinal string comparison for name, description and URL, then compares the
            // Guid. A clone equals its source until either is edited.
            if (!string.Equals(this.documentName, reference.documentName))
            {
                return false;
            }

            if (!string.Equals(this.description, reference.description))
            {
                return false;
            }

            if (!string.Equals(this.documentUrl, reference.documentUrl)) {
                return false;
            }

            if (reference.guid != this.guid)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals, because equal instances must share a Guid.
            return this.guid.GetHashCode();
        }

        #region ICloneable Members

        public object Clone()
        {
            // Uses the private copy constructor, so the clone has the same Guid and compares equal
            // to this instance.
            return new ProcedureDocumentSummary(this);
        }

        #endregion

        /// <summary>
        /// Provides a simple string representation of this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> value representing the <see cref="ProcedureDocumentSummary.DocumentName" /> value of this instance.</returns>
        public override string ToString()
        {
            return documentName;
        }

        public bool IsMatch(string search_text)
        {
            // Case-insensitive substring match on name and URL only, not description, using
            // current-culture lowercasing. A null search_text throws.
            string search_text_lower = search_text.ToLower();
            return (documentName != null && documentName.ToLower().Contains(search_text_lower)) || (documentUrl != null && documentUrl.ToLower().Contains(search_text_lower));
        }
    }
}
