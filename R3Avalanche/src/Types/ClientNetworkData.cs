/*
 * Carries one block of raw bytes for a contact, tagged with a data kind, a file format and a UTC
 * timestamp, and supports custom binary serialization. Each public constructor ends in the
 * five-argument one, and the short form stamps DateTime.UtcNow. The serialization constructor and
 * GetObjectData read and write the same five short keys through an ISerializationInfo obtained
 * from Versioning for this type, so keys and their types must stay paired in both. Only the
 * timestamp can change after construction.
 */
using System;
using System.Runtime.Serialization;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class ClientNetworkData : ISerializable
    {
        private readonly string contactUniqueId;
        private readonly ClientNetworkDataType dataType;
        private readonly FileType dataFormat;
        private DateTime timestamp;
        private readonly byte[] data;


	    public ClientNetworkData(string contactUniqueId, ClientNetworkDataType dataType, FileType dataFormat, byte[] data)
            : this(contactUniqueId, dataType, dataFormat, DateTime.UtcNow, data)
        {
        }


	    public ClientNetworkData(string contactUniqueId, ClientNetworkDataType dataType, FileType dataFormat, DateTime timestamp, byte[] data)
        {
            this.contactUniqueId = contactUniqueId;
            this.dataType = dataType;
            this.dataFormat = dataFormat;
            this.timestamp = timestamp;
            this.data = data;
        }


	    /// <summary>
	    /// Copies the fields of reference, but the cast does not clone the array, so both instances
	    /// share one byte array; a null reference throws.
	    /// </summary>
	    public ClientNetworkData(ClientNetworkData reference)
            : this(reference.contactUniqueId, reference.dataType, reference.dataFormat, reference.timestamp, (byte[]) reference.data)
        {
            
        }

        protected ClientNetworkData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo

            info = R3.Avalanche.Utils.Versioning.GetDeserializer(original_info, context, typeof(ClientNetworkData));

            contactUniqueId = info.GetString("CI");
            dataType = (ClientNetworkDataType) info.GetValue("CT", typeof(ClientNetworkDataType));
            dataFormat = (FileType)info.GetValue("CF", typeof(FileType));
            timestamp = (DateTime)info.GetValue("CS", typeof(DateTime)); 
            data = (byte[])info.GetValue("CD", typeof(byte[]));
        }   

        #region ISerializable Members

        /// <summary>
        /// Serialize Members
        /// </summary>
        /// <param name="original_info"></param>
        /// <param name="context"></param>
        public virtual void GetObjectData(SerializationInfo original_info, StreamingContext context)
        {
            ISerializationInfo

            info = R3.Avalanche.Utils.Versioning.GetSerializer(original_info, context, typeof(ClientNetworkData));

            info.AddValue("CI", contactUniqueId);
            info.AddValue("CT", dataType);
            info.AddValue("CF", dataFormat);
            info.AddValue("CS", timestamp);
            info.AddValue("CD", data);
        }


	    #endregion

        public string ContactUniqueId
        {
            get { return contactUniqueId; }
        }

        public FileType DataFormat
        {
            get { return dataFormat; }
        }

        public ClientNetworkDataType DataType
        {
            get { return dataType; }
        }

        public DateTime Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        /// <summary>
        /// Exposed as object, so callers must cast back to byte[] to read the bytes.
        /// </summary>
        public object Data
        {
            get { return data; }
        }

        /// <summary>
        /// Combines kind and contact: a type that prints as A and contact "c1" give "A_c1", so one
        /// contact gets a different id for each data kind.
        /// </summary>
        public string StreamUniqueId
        {
            get { return string.Format("{0}_{1}", dataType, contactUniqueId); }
        }
    }
}
