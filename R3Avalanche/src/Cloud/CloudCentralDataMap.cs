/*
 * Maps CloudCentralData with SingletonId as an assigned key, so the value the constructor sets is
 * stored as is, and the other three properties as plain columns.
 */
using R3.Avalanche.Database.NH;


namespace R3.Avalanche.Cloud
{
    public class CloudCentralDataMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<CloudCentralData>
    {
        public CloudCentralDataMap()
        {
            Id(x => x.SingletonId, map => map.Generator(NHibernate.Mapping.ByCode.Generators.Assigned));
            Property(x => x.UniqueId);
            Property(x => x.IsMaintenanceModeEnabled);
            Property(x => x.ExpectedMaintenanceEndTime);
        }
    }
}
