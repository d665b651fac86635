/*
 * Maps the company configuration entity to the "companyconfig" table for NHibernate, using only
 * its two string properties.
 */
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH
{
    public class db_companyconfigMap : ClassMapping<db_companyconfig>
    {
        public db_companyconfigMap()
        {
            Table("companyconfig");
            // The two columns form a composite identifier, so each distinct pair of values is one
            // row, each value capped at 450 characters.
            ComposedId(
                idmap =>
                {
                    idmap.Property<string>(x => x.competencyoptions, map => { map.Column("competencyoptions"); map.Length(450); });
                    idmap.Property<string>(x => x.markinglabelpresets, cmap => { cmap.Column("markinglabelpresets"); cmap.Length(450); });
                });              
        }
    }
}
