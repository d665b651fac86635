/*
 * Record of one cloud management endpoint, with its id, address, WCF port, heartbeat timestamp and
 * destroyed flag. It can be sent with protobuf-net and stored through the NHibernate mapping
 * defined beside it.
 */
using System;
using System.Collections.Generic;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using ProtoBuf;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    [ProtoContract]
    public class CloudManagementInfo
    {
        /// <summary>
        /// Chains to the protected constructor, so CustomInformation starts as an empty dictionary
        /// before the other values are set.
        /// </summary>
        public CloudManagementInfo(Guid uniqueId, DateTime lastUpdateTimestamp, string ipAddress, int wcfPort, bool stateless, bool isDestroyed, string version) : this()
        {
            UniqueId = uniqueId;
            LastUpdateTimestamp = lastUpdateTimestamp;
            IPAddress = ipAddress;
            WCFPort = wcfPort;
            Stateless = stateless;
            IsDestroyed = isDestroyed;
            Version = version;
        }

        /// <summary>
        /// Parameterless constructor for serializers and NHibernate. The members are virtual, as
        /// NHibernate proxies require.
        /// </summary>
        protected CloudManagementInfo()
        {
            this.CustomInformation = new Dictionary<string, string>();
        }

        /// <summary>
        /// The ProtoMember numbers are wire tags; changing one breaks reading data that was already
        /// serialized.
        /// </summary>
        [ProtoMember(1)]
        public virtual Guid UniqueId { get; set; }

        [ProtoMember(2)]
        public virtual DateTime LastUpdateTimestamp { get; set; }

        [ProtoMember(3)]
        public virtual bool IsDestroyed { get; set; }

        [ProtoMember(4)]
        public virtual string IPAddress { get; set; }

        [ProtoMember(5)]
        public virtual int WCFPort { get; set; }

        [ProtoMember(6)]
        public virtual IDictionary<string, string> CustomInformation { get; set; }

        [ProtoMember(7)]
        public virtual bool Stateless { get; set; }
        [ProtoMember(8)]
        public virtual string Version { get; set; }
    }

    public class CloudManagementInfoMap : ClassMapping<CloudManagementInfo>
    {
        public CloudManagementInfoMap()
        {
            Id(x => x.UniqueId, map =>
            {
                // Assigned generator: the caller must set UniqueId before saving, because
                // NHibernate does not create it.
                map.Generator(Generators.Assigned);
            });
            Property(x => x.LastUpdateTimestamp);
            Property(x => x.IsDestroyed, map =>
            {
                // Indexed; GetIsAliveCriterion filters on a property of this name.
                map.Index("idx__CloudManagementInfo_IsDestroyed");
            });
            Property(x => x.IPAddress);
            Property(x => x.WCFPort);
            this.MapDictionary(x => x.CustomInformation, "CustomInformation");
            Property(x => x.Stateless);
            Property(x => x.Version);
        }
    }
}
