/*
 * Maps every ServerAgentInfo property to NHibernate, with the caller-assigned GatewayId as the
 * key. InstanceTypeId and IsDestroyed are indexed for lookups, and CustomInformation goes through
 * the MapDictionary helper.
 */
using System;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using NHibernate.Type;
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    public class ServerAgentInfoMap : ClassMapping<ServerAgentInfo>
    {
        public ServerAgentInfoMap()
        {
            Id(x => x.GatewayId, map => map.Generator(Generators.Assigned));
            Property(x => x.GatewayIP);
            Property(x => x.WCFGatewayPort);
            Property(x => x.MachineDescription);
            Property(x => x.InstanceTypeId, m =>
            {
                m.Index("idx__ServerAgentInfo_InstanceTypeId");
                // The indexed string column takes its length from
                // NHibernateUtils.MaxStringLengthForIndexedColumn.
                m.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
            });
            Property(x => x.LastUpdateTimestamp);
            Property(x => x.LastConnectedCloudUniqueId);
            this.MapDictionary(x => x.CustomInformation, "CustomInformation");
            Property(x => x.LastIdleTimestamp);
            Property(x => x.IsDestroyed, map => map.Index("idx__ServerAgentInfo_IsDestroyed"));
            Property(x => x.CreatedAt);
            Property(x => x.Version);
        }

    }
}
