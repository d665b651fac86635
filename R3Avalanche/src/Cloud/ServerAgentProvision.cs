/*
 * Records one server agent provision: its agent, instance type id, creation and request times, a
 * maximum resource budget, and the portion of that budget not yet used by node provisions. The
 * maximum and free amounts are separate CloudResourceUnit objects, and the free amount is a cached
 * value that RefreshCachedState rebuilds from the node provisions CloudLogic returns for this
 * provision. Equality rests on ProvisionId alone, and the NHibernate mapping stores both resource
 * units as related rows that are saved and deleted along with the provision.
 */
using System;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using NHibernate;
using R3.Avalanche.Database.NH;
using R3.Avalanche.Utils;
using ProtoBuf;

namespace R3.Avalanche.Cloud
{
    [Serializable]
    [ProtoContract]
    [DataContract]
    public class ServerAgentProvision
    {
        [ProtoMember(1)]
        [DataMember]
        public virtual Guid ProvisionId { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public virtual ServerAgentInfo AgentInfo { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public virtual DateTime CreatedAt { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public virtual DateTime ServerRequestedAt { get; set; }
        
        [DataMember]
        [ProtoMember(5)]
        public virtual string InstanceTypeId { get; set; }

        /// <summary>
        /// Server Agent MAX resource. Agent mustn't exceed this resources.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        public virtual CloudResourceUnit MaxCloudResource { get; set; }

        /// <summary>
        /// When was the last time Server Agent was asked to shutdown because it has no node provisions
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        public virtual DateTime LastShutdownRequested { get; set; }

        /// <summary>
        /// Contains resources which Server Agent didn't consume yet
        /// </summary>
        [DataMember]
        [ProtoMember(8)]
        public virtual CloudResourceUnit FreeCloudResource { get; set; }

        protected ServerAgentProvision()
        {
            CreatedAt = DateTime.UtcNow;
            // Both times start at SqlDateTime.MinValue, the earliest value a SQL Server datetime
            // column accepts, so they can be stored before any request happens.
            ServerRequestedAt = SqlDateTime.MinValue.Value;
            MaxCloudResource = new CloudResourceUnit();
            // Free is a clone rather than the same object, because Substract changes a unit in
            // place and would otherwise alter the maximum too.
            FreeCloudResource = MaxCloudResource.Clone();
            LastShutdownRequested = SqlDateTime.MinValue.Value;
        }

        public ServerAgentProvision(string nodeManagerUniqueId, CloudResourceUnit maxResourceUnit)
            : this()
        {
            // The nodeManagerUniqueId argument becomes InstanceTypeId.
            InstanceTypeId = nodeManagerUniqueId;
            // Clones twice, so neither property shares the caller's unit or the other property's
            // object.
            MaxCloudResource = maxResourceUnit.Clone();
            FreeCloudResource = maxResourceUnit.Clone();
        }

        /// <summary>
        ///  Refreshes all cached state like FreeCloudResource
        /// </summary>
        public virtual void RefreshCachedState(ISession session)
        {
            // Assigns a newly calculated unit object instead of updating the existing
            // FreeCloudResource in place.
            FreeCloudResource = calculateFreeCloudResource(session);
        }

        /// <summary>
        /// Calculates free resources
        /// </summary>
        private CloudResourceUnit calculateFreeCloudResource(ISession session)
        {
            // Passes null as the third argument; the lambda subtracts each provision's
            // UsedCloudResource from a clone of MaxCloudResource with no clamping. Example: a
            // maximum of (1000,1000,8,8192) with two node provisions each using (100,100,2,1024)
            // gives (800,800,4,6144).
            var all_node_provisions = CloudLogic.GetNodeProvisionForServerAgent(session, this, null);
            var free_resource = MaxCloudResource.Clone();
            StructureUtils.Foreach(all_node_provisions, prov => free_resource.Substract(prov.UsedCloudResource));
            return free_resource;
        }

        protected bool Equals(ServerAgentProvision other)
        {
            return ProvisionId.Equals(other.ProvisionId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares runtime types, so instances of different classes are never equal even with
            // the same ProvisionId.
            if (obj.GetType() != GetType()) return false;
            return Equals((ServerAgentProvision) obj);
        }

        public override int GetHashCode()
        {
            return ProvisionId.GetHashCode();
        }
    }

    public class ServerAgentProvisionMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<ServerAgentProvision>
    {
        public ServerAgentProvisionMap()
        {
            Id(x => x.ProvisionId, map =>
                                       {
                                           map.Generator(NHibernate.Mapping.ByCode.Generators.GuidComb);
                                       });
            ManyToOne(x => x.AgentInfo);
            Property(x => x.CreatedAt);
            Property(x => x.ServerRequestedAt);
            Property(x => x.InstanceTypeId, map =>
                                       {
                                           // InstanceTypeId is indexed, and its length is capped
                                           // at NHibernateUtils.MaxStringLengthForIndexedColumn.
                                           map.Index("idx__ServerAgentProvision_InstanceTypeId");
                                           map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
                                       });
            ManyToOne(x => x.MaxCloudResource, map =>
                                               {
                                                   // Cascade.All makes saving or deleting the provision
                                                   // do the same for its maximum resource row;
                                                   // FreeCloudResource below is mapped the same way.
                                                   map.Cascade(NHibernate.Mapping.ByCode.Cascade.All);
                                               });
            Property(x => x.LastShutdownRequested);
            ManyToOne(x => x.FreeCloudResource, map =>
                                               {
                                                   map.Cascade(NHibernate.Mapping.ByCode.Cascade.All);
                                               });
        }
    }
}
