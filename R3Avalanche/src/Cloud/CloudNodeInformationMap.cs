/*
 * Maps CloudNodeInformation to the database through NHibernate. Rows are keyed by the
 * caller-assigned AgentId, and the columns used to look nodes up are indexed.
 */
using System;
using R3.Avalanche.Database.NH;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace R3.Avalanche.Cloud
{
    public class CloudNodeInformationMap : ClassMapping<CloudNodeInformation>
    {
        public CloudNodeInformationMap()
        {
            Id(x => x.AgentId, map => map.Generator(Generators.Assigned));
           
            // AgentIP is indexed and capped at 100 characters.
            Property(x => x.AgentIP, map =>
            {
                map.Index("idx__CloudNodeInformation_AgentIP");
                map.Length(100);
            });
            
            this.MapDictionary(x => x.CustomInformation, "CustomInformation");
            Property(x => x.IsDestroyed, map => map.Index("idx__CloudNodeInformation_IsDestroyed"));

            // Indexed string columns take their length from
            // NHibernateUtils.MaxStringLengthForIndexedColumn.
            Property(x => x.InstanceTypeId, map =>
            {
                map.Index("idx__CloudNodeInformation_instancetypeid");
                map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
            });
            Property(x => x.CapabilityId, map =>
            {
                map.Index("idx__CloudNodeInformation_capabilityid");
                map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
            });

            Property(x => x.RelatedProvisionId, map => map.Index("idx__CloudNodeInformation_relatedprovisionid"));
            Property(x=>x.Status, map =>
            {
                map.Index("idx__CloudNodeInformation_Status");
                map.Length(200);
            });
            Property(x=>x.InitMessage);

            // Parent refers to another mapped entity and is stored as an indexed foreign key
            // column.
            ManyToOne(x=>x.Parent, map => map.Index("idx__CloudNodeInformation_Parent"));

            // Only NodeValidUntil is declared not-nullable here, so every saved node needs a value
            // for it.
            Property(x => x.NodeValidUntil, map => map.NotNullable(true));
        }
    }
}
