/*
 * Maps CloudServiceStatus with an assigned UniqueId key, which the CloudServiceData constructor
 * sets, plus columns for State and StatusMessage.
 */
using R3.Avalanche.Database.NH;

namespace R3.Avalanche.Cloud
{
    public class CloudServiceStatusMap : NHibernate.Mapping.ByCode.Conformist.ClassMapping<CloudServiceStatus>
    {
        public CloudServiceStatusMap()
        {
            Id(x => x.UniqueId, idmap => idmap.Generator(NHibernate.Mapping.ByCode.Generators.Assigned));
            Property(x => x.State);
            Property(x => x.StatusMessage);
        }
    }
}
