/*
 * Tracks the file type, timestamp, length and MD5 hash recorded for each piece of synchronized
 * content, keyed by content id. The entries live in one dictionary. That dictionary is serialized
 * both as protobuf member 1 and through ISerializable via the Versioning helpers. The whole object
 * can also round-trip through a text form via SerializeUtils.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable()]
    [ProtoContract]
    public class ContentSynchronizationInfo : ISerializable
    {
        [ProtoMember(1)]
        private Dictionary<string, IndividualContentSyncInfo> contentInfo = new Dictionary<string, IndividualContentSyncInfo>();

        public ContentSynchronizationInfo()
        {
        }
        
        #region ISerializable
        /// <summary>
        /// Reads the dictionary back under the same key that GetObjectData writes; renaming the key
        /// on only one side would break loading of stored data.
        /// </summary>
        protected ContentSynchronizationInfo(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(ContentSynchronizationInfo));
            contentInfo = (Dictionary<string, IndividualContentSyncInfo>)info.GetValue("ContentSynchronizationInfo_contentInfo", typeof(Dictionary<string, IndividualContentSyncInfo>));
        }

        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(ContentSynchronizationInfo));
            info.AddValue("ContentSynchronizationInfo_contentInfo", contentInfo);
        }
        #endregion

        /// <summary>
        /// Assigning through the indexer replaces any existing entry for the same id instead of
        /// throwing, so re-adding content updates its record.
        /// </summary>
        public void AddContentInfo(string contentId, FileType fileType, DateTime timestamp, long dataLength, string md5Hash)
        {
            contentInfo[contentId] = new IndividualContentSyncInfo(contentId, fileType, timestamp, dataLength, md5Hash);
        }

        /// <summary>
        /// An unknown id is ignored.
        /// </summary>
        public void RemoveContentInfo(string contentId)
        {
            contentInfo.Remove(contentId);
        }

        public List<string> UsedContentIds
        {
            get
            {
                // Returns a copy of the keys, so callers can change the list, or add and remove
                // entries while iterating it, without touching this object.
                return new List<string>(contentInfo.Keys);
            }
        }

        public string ToText()
        {
            return SerializeUtils.ToText(this);
        }

        public static ContentSynchronizationInfo FromText(string text)
        {
            var obj = SerializeUtils.FromText(text);
            // Yields null when the text deserializes to some other type.
            return obj as ContentSynchronizationInfo;
        }

        public IndividualContentSyncInfo GetSyncInfo(string contentId)
        {
            if (contentInfo.ContainsKey(contentId))
            {
                return contentInfo[contentId];
            }

            // Unknown ids give null rather than an exception.
            return null;
        }
    }

    [Serializable()]
    [ProtoContract]
    public class IndividualContentSyncInfo
    {
        [ProtoMember(1)]
        public readonly string ContentId;
        [ProtoMember(2)]
        public readonly FileType FileType;
        [ProtoMember(3)]
        public readonly DateTime TimeStamp;
        [ProtoMember(4)]
        public readonly long DataLength;
        [ProtoMember(5)]
        public readonly string Md5Hash;

        protected IndividualContentSyncInfo()
        {
        }

        public IndividualContentSyncInfo(string contentId, FileType fileType, DateTime timestamp, long dataLength, string md5Hash)
        {
            ContentId = contentId;
            FileType = fileType;
            TimeStamp = timestamp;
            DataLength = dataLength;
            Md5Hash = md5Hash;
        }
    }
}
