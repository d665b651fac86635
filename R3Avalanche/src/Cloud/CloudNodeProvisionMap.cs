/*
 * Maps CloudNodeProvision with a GuidComb key, plain and indexed columns, and many-to-one links to
 * the node information, resource unit, container and owning service.
 */
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    public class CloudNodeProvisionMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<CloudNodeProvision>
    {
        public CloudNodeProvisionMap()
        {
            Id(x => x.ProvisionId, map => map.Generator(NHibernate.Mapping.ByCode.Generators.GuidComb));

            ManyToOne(x => x.ExistingNode);

            Property(x => x.CreatedOn);
            // Indexed string columns are capped at
            // NHibernateUtils.MaxStringLengthForIndexedColumn, so instance type and capability ids
            // must fit that length.
            Property(x => x.InstanceTypeId,
                     map =>
                     {
                         map.Index("idx__CloudNodeProvision_instancetypeid");
                         map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
                     });
            Property(x => x.CapabilityId,
                     map =>
                     {
                         map.Index("idx__CloudNodeProvision_capabilityid");
                         map.Length(NHibernateUtils.MaxStringLengthForIndexedColumn);
                     });
            this.MapDictionary(x => x.SetupParameter, "SetupParameter");
            Property(x => x.ShutdownRequested, map => map.Index("idx__CloudNodeProvision_ShutdownRequested"));
            // Cascade All with DeleteOrphans carries saves and deletes of a provision over to its
            // CloudResourceUnit, which fits the constructors giving each provision its own unit
            // instance.
            ManyToOne(x => x.UsedCloudResource, map => map.Cascade(NHibernate.Mapping.ByCode.Cascade.All | NHibernate.Mapping.ByCode.Cascade.DeleteOrphans));

            ManyToOne(x => x.Container);

            // ServiceOwner is non-nullable, so every stored provision needs an owner, and it loads
            // lazily without a proxy; CloudServiceData filters on this property by the name
            // "ServiceOwner".
            ManyToOne(x => x.ServiceOwner, map => {
                                                      map.NotNullable(true);
                                                      map.Lazy(NHibernate.Mapping.ByCode.LazyRelation.NoProxy);
                                                      });

            Property(x => x.IsGarbageCollected, map => map.Index("idx__CloudNodeProvision_IsGarbageCollected"));

            Property(x => x.CreationFailureMessage);
            Property(x => x.LastRequestedTime);
            Property(x => x.ShutdownDelayAfterLastUsageTime);
        }

    }
}
