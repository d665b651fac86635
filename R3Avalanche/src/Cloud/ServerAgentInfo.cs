/*
 * Records what is known about one server agent: its gateway address and port, instance type,
 * version and custom key-value data. It also keeps timestamps for the last update, idle time and
 * creation. It is serialized through protobuf-net and data contracts and stored through
 * NHibernate. Three constructors chain down to a private one that sets every field; the public
 * ones differ only in where LastUpdateTimestamp comes from. Equality and hashing cover every
 * field, timestamps included.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Humanizer;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Type;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Utils;
using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
    [DataContract]
    public class ServerAgentInfo : IDestructibleObject
    {
        /// <summary>
        /// The ProtoMember numbers identify each field in protobuf data. Existing numbers must stay
        /// unchanged, and new members need unused numbers.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public virtual string GatewayId { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public virtual string GatewayIP { get; set; }
        [ProtoMember(3)]
        [DataMember]
        public virtual int WCFGatewayPort { get; set; }
        [ProtoMember(4)]
        [DataMember]
        public virtual string MachineDescription { get; set; }

        [ProtoMember(5)]
        [DataMember]
        public virtual string InstanceTypeId { get; set; }

        [ProtoMember(6)]
        [DataMember]
        public virtual DateTime LastUpdateTimestamp { get; set; }
        [ProtoMember(7)]
        [DataMember]
        public virtual Guid LastConnectedCloudUniqueId { get; set; }

        [ProtoMember(8)]
        [DataMember]
        public virtual IDictionary<string, string> CustomInformation { get; set; }

        [ProtoMember(9)]
        [DataMember]
        public virtual DateTime LastIdleTimestamp { get; set; }

        [ProtoMember(10)]
        [DataMember]
        public virtual bool IsDestroyed { get; set; }

        [ProtoMember(11)]
        [DataMember]
        public virtual DateTime CreatedAt { get; set; }

        [ProtoMember(12)]
        [DataMember]
        public virtual string Version { get; set; }

        /// <summary>
        /// Sets defaults before any argument is applied. LastIdleTimestamp starts at
        /// DateTime.MaxValue, and both LastUpdateTimestamp and CreatedAt start at the current UTC
        /// time.
        /// </summary>
        protected ServerAgentInfo()
        {
            LastUpdateTimestamp = DateTime.UtcNow;
            LastConnectedCloudUniqueId = Guid.Empty;
            CustomInformation = new Dictionary<string, string>();
            LastIdleTimestamp = DateTime.MaxValue;
            IsDestroyed = false;
            CreatedAt = DateTime.UtcNow;
        }

        /// <summary>
        /// Copies every field from reference, keeping its LastUpdateTimestamp rather than taking
        /// the current time. CustomInformation is copied into a new dictionary, so
        /// reference.CustomInformation must not be null.
        /// </summary>
        public ServerAgentInfo(ServerAgentInfo reference) : this(
            reference.GatewayId, 
            reference.InstanceTypeId, 
            reference.GatewayIP, 
            reference.WCFGatewayPort, 
            reference.MachineDescription, 
            reference.LastUpdateTimestamp,
            reference.LastConnectedCloudUniqueId ,
            new Dictionary<string, string>(reference.CustomInformation), 
            reference.LastIdleTimestamp,
            reference.IsDestroyed, 
            reference.CreatedAt, 
            reference.Version)
        {
        }

        /// <summary>
        /// Works like the private constructor, except that LastUpdateTimestamp is always set to the
        /// current UTC time.
        /// </summary>
        public ServerAgentInfo(
            string gatewayId,
            string instanceTypeId,
            string gatewayIP,
            int wcfGatewayPort,
            string machineDescription,
            Guid lastConnectedCloudUniqueId,
            Dictionary<string, string> customInformation,
            DateTime lastIdleTimestamp,
            bool isDestroyed,
            DateTime createdAt,
            string version) : this(gatewayId, 
                instanceTypeId, 
                gatewayIP, 
                wcfGatewayPort, 
                machineDescription, 
                DateTime.UtcNow, 
                lastConnectedCloudUniqueId, 
                customInformation, 
                lastIdleTimestamp, 
                isDestroyed, 
                createdAt, 
                version)
        {            
        }

        private ServerAgentInfo(string gatewayId, 
            string instanceTypeId, 
            string gatewayIP, 
            int wcfGatewayPort, 
            string machineDescription, 
            DateTime lastUpdateTime, 
            Guid lastConnectedCloudUniqueId,
            Dictionary<string,string> customInformation,
            DateTime lastIdleTimestamp,
            bool isDestroyed,
            DateTime createdAt,
            string version):this()
        {
            GatewayId = gatewayId;
            GatewayIP = gatewayIP;
            WCFGatewayPort = wcfGatewayPort;
            MachineDescription = machineDescription;
            InstanceTypeId = instanceTypeId;
            LastUpdateTimestamp = lastUpdateTime;
            LastConnectedCloudUniqueId = lastConnectedCloudUniqueId;
            // Copies the given dictionary so later changes to the caller's dictionary do not reach
            // this object. A null argument gives an empty dictionary.
            CustomInformation = new Dictionary<string, string>(customInformation ?? new Dictionary<string, string>());
            LastIdleTimestamp = lastIdleTimestamp;
            IsDestroyed = isDestroyed;
            CreatedAt = createdAt;
            Version = version;
        }

        public override string ToString()
        {
            // Formats as "IP:port - instance type". For example, GatewayIP "host", port 8080 and
            // type "t1" give "host:8080 - t1".
            return string.Format("{0}:{1} - {2}", GatewayIP, WCFGatewayPort, InstanceTypeId);
        }

        /// <summary>
        /// Compares all twelve fields, so two records for the same gateway that differ only in
        /// LastUpdateTimestamp are not equal. CustomInformation is compared with
        /// StructureUtils.IsDictionaryEquals. The argument must not be null; Equals(object) checks
        /// that first.
        /// </summary>
        protected bool Equals(ServerAgentInfo other)
        {
            return string.Equals(GatewayId, other.GatewayId) && 
                string.Equals(GatewayIP, other.GatewayIP) && 
                WCFGatewayPort == other.WCFGatewayPort && 
                string.Equals(MachineDescription, other.MachineDescription) && 
                string.Equals(InstanceTypeId, other.InstanceTypeId) &&
                LastUpdateTimestamp.Equals(other.LastUpdateTimestamp) &&
                LastConnectedCloudUniqueId.Equals(other.LastConnectedCloudUniqueId) &&
                StructureUtils.IsDictionaryEquals(CustomInformation, other.CustomInformation) &&
                LastIdleTimestamp.Equals(other.LastIdleTimestamp) &&
                IsDestroyed.Equals(other.IsDestroyed) && CreatedAt.Equals(other.CreatedAt) && 
                string.Equals(Version, other.Version);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so an instance of a derived type never equals
            // a plain ServerAgentInfo.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ServerAgentInfo) obj);
        }

        public override int GetHashCode()
        {
            // Combines field hashes by multiplying the running value by 397 and XOR-ing in the
            // next one. unchecked lets the multiplications wrap on overflow instead of throwing.
            // Because the fields are mutable, changing one changes the hash, so an instance must
            // not be modified while it is a key in a hash-based collection.
            unchecked
            {
                var hashCode = (GatewayId != null ? GatewayId.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (GatewayIP != null ? GatewayIP.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ WCFGatewayPort;
                hashCode = (hashCode*397) ^ (MachineDescription != null ? MachineDescription.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (InstanceTypeId != null ? InstanceTypeId.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ LastUpdateTimestamp.GetHashCode();
                hashCode = (hashCode*397) ^ LastConnectedCloudUniqueId.GetHashCode();
                // Only the entry count of CustomInformation goes into the hash. Dictionaries with
                // different contents but the same size add the same value.
                hashCode = (hashCode*397) ^ (CustomInformation != null ? CustomInformation.Count : 0);
                hashCode = (hashCode * 397) ^ LastIdleTimestamp.GetHashCode();
                hashCode = (hashCode*397) ^ IsDestroyed.GetHashCode();
                hashCode = (hashCode*397) ^ CreatedAt.GetHashCode();
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
