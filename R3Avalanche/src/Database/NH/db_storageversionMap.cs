/*
 * Maps the "storageversion" table, one row per storage version number with its date.
 */
using FluentMigrator;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH
{
    public class db_storageversionMap : ClassMapping<db_storageversion>
    {
        public db_storageversionMap()
        {
            Table("storageversion");

            // The application assigns the version number rather than NHibernate generating it, so
            // it must be set before saving.
            Id(x => x.storageversionnumber, map => {
                map.Column("storageversionnumber");
                map.Generator(NHibernate.Mapping.ByCode.Generators.Assigned);
            }
            );

            Property(x => x.versiondate, map => map.Column("versiondate"));
            
        }
    }
}
