/*
 * Maps CloudServiceData with an assigned key, indexed capability and flag columns, two
 * dictionaries, a cascading Status link and the UsedBy bag.
 */
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    public class CloudServiceDataMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<CloudServiceData>
    {
        public CloudServiceDataMap()
        {
            // Assigned means NHibernate never generates this key, so the constructor's uniqueId
            // must be set and distinct before saving.
            Id(x => x.UniqueId, idmap => idmap.Generator(NHibernate.Mapping.ByCode.Generators.Assigned));
            Property(x => x.CapabilityId,
                     map =>
                     {
                         map.Index("idx__CloudServiceData_CapabilityId");
                         map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
                     });
            Property(x => x.IsDestroyed, map => map.Index("idx__CloudServiceData_IsDestroyed"));
            Property(x => x.IsGarbageCollected, map => map.Index("idx__CloudServiceData_IsGarbageCollected"));
            this.MapDictionary(x => x.ServiceSettings, "ServiceDescription");
            this.MapDictionary(x => x.CustomInformation, "CustomInformation");
            Property(x => x.Description);

            // Cascade All carries saves and deletes to the Status row, whose key is the GUID
            // string made by the CloudServiceData constructor.
            ManyToOne(x => x.Status, map => map.Cascade(NHibernate.Mapping.ByCode.Cascade.All));

            this.MapBag(x => x.UsedBy, "UsedBy");
        }
    }
}
