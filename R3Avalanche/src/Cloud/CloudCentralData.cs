/*
 * Holds one shared record of a maintenance-mode flag, an optional expected end time and a separate
 * UniqueId. The constructor gives every instance the key currently held in SINGLETON_ID, so all
 * default-built instances address one stored row.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [DataContract]
    [ProtoContract]
    public class CloudCentralData
    {
        public static Guid SINGLETON_ID = Guid.Empty;

        [ProtoMember(1)]
        [DataMember]
        public virtual Guid SingletonId { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public virtual Guid UniqueId { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public bool IsMaintenanceModeEnabled { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public DateTime? ExpectedMaintenanceEndTime { get; set; }

        public CloudCentralData()
        {
            SingletonId = SINGLETON_ID;
        }
    }
}
