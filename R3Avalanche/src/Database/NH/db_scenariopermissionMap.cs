/*
 * Maps scenario permissions to the "scenariopermission" table, keyed by scenario, login and group
 * together, with three permission values stored in indexed columns.
 */
using FluentMigrator;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH
{
    public class db_scenariopermissionMap : ClassMapping<db_scenariopermission>
    {
        public db_scenariopermissionMap()
        {
            Table("scenariopermission");

            // Because the identifier is composite, a row is unique per scenario, login and group
            // combination; changing any of these addresses a different row.
            ComposedId(
                idmap =>
                {
                    idmap.Property<int>(x => x.scenarioid, map => map.Column("scenarioid"));
                    idmap.Property<string>(x => x.login, map => { map.Column("login"); map.Length(450); });
                    idmap.Property<string>(x => x.groupid, map => { map.Column("groupid"); map.Length(450); });
                });
            
            // Each permission column gets its own named index, so a query filtering on one kind of
            // permission can use it.
            Property(x => x.playpermission, map => { map.Column("playpermission"); map.Index("db_scenariopermission_idx__playpermission"); });
            Property(x => x.editpermission, map => { map.Column("editpermission"); map.Index("db_scenariopermission_idx__editpermission"); });
            Property(x => x.reviewpermission, map => { map.Column("reviewpermission"); map.Index("db_scenariopermission_idx__reviewpermission"); });
        }
    }
}
