/*
 * Extends ClientNetworkData with the id of the radio channel the data belongs to, carrying it
 * through custom serialization alongside the base fields.
 */
using System;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class RadioTransmissionData : ClientNetworkData
    {
        private readonly string channelId;

        public RadioTransmissionData(string contactUniqueId, ClientNetworkDataType dataType, FileType dataFormat, byte[] data, string channelId, DateTime timestamp)
            : base(contactUniqueId, dataType, dataFormat, timestamp, data)
        {
            this.channelId = channelId;
        }

        /// <summary>
        /// De-serializing constructor for RadioTransmissionData.
        /// </summary>
        protected RadioTransmissionData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
            : base(original_info,context)
        {
            ISerializationInfo info = Versioning.GetDeserializer(original_info, context, typeof(RadioTransmissionData));

            // The chained base constructor has already restored the base fields. The channel id is
            // read back under "RI", which must match the key in GetObjectData.
            channelId = info.GetString("RI");
        } //RadioTransmissionData(...)


        /// <summary>
        /// Standard override that gets called when someone tries to serialize us.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo original_info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base fields are written first into the same SerializationInfo, then the channel id
            // is added under "RI" through this type's own versioned wrapper.
            base.GetObjectData(original_info, context);

            ISerializationInfo info = Versioning.GetSerializer(original_info, context, typeof(RadioTransmissionData));
            info.AddValue("RI", channelId);
        }//GetObjectData

        public string ChannelId { get { return channelId; } }
    }
}
