/*
 * Identifies a stored content file by its category and file id, and turns an instance to and from
 * text with DataContractSerializeUtils so it can be kept as one string. Two instances are equal
 * when both values match.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable()]
    [DataContract()]
    public class ContentFileStorageLocation
    {
        public ContentFileStorageLocation(StorageContentCategory contentCategory, string fileId)
        {
            this.FileId = fileId;
            this.ContentCategory = contentCategory;
        }

        [DataMember()]
        public StorageContentCategory ContentCategory { get; private set; }

        [DataMember()]
        public string FileId { get; private set; }

        #region Object overrides

        protected bool Equals(ContentFileStorageLocation other)
        {
            // FileId uses ordinal string equality and the category compares by enum value.
            return string.Equals(FileId, other.FileId) && ContentCategory == other.ContentCategory;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing exact runtime types keeps a subclass instance unequal to a base instance
            // with the same values.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ContentFileStorageLocation)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The FileId hash is multiplied by 397 before the XOR with the category value, so
                // ids differing only in category get different hashes. A null FileId counts as 0,
                // and unchecked lets the multiply wrap instead of throwing.
                return ((FileId != null ? FileId.GetHashCode() : 0) * 397) ^ (int)ContentCategory;
            }
        }

        #endregion Object overrides

        public string ToFileInfo()
        {
            return DataContractSerializeUtils<ContentFileStorageLocation>.ToText(this);
        }

        public static ContentFileStorageLocation FromFileInfo(string fileInfo)
        {
            // Null or empty text yields null rather than a deserialisation error.
            if (String.IsNullOrEmpty(fileInfo))
            {
                return null;
            }
            return DataContractSerializeUtils<ContentFileStorageLocation>.FromText(fileInfo);
        }
    }
}
