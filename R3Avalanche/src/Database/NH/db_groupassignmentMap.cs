/*
 * Maps db_groupassignment onto the groupassignment table as a plain link between a user group and
 * a login, with no columns besides its composite key.
 */
namespace R3.Avalanche.Database.NH
{
    using NHibernate;
    using NHibernate.Mapping.ByCode;
    using NHibernate.Mapping.ByCode.Conformist;
    using R3.Avalanche.SimTypes;
    using R3.Avalanche.Types;

    public class db_groupassignmentMap : ClassMapping<db_groupassignment>
    {
        public db_groupassignmentMap()
        {
            this.Table("groupassignment");

            ComposedId(idmap =>
                            {
                                // The group part of the key is an entity reference stored in
                                // groupid, so each group and login pair can appear only once, and
                                // the group it names is loaded as an object.
                                idmap.ManyToOne(x => x.group, map =>
                                                                {
                                                                    map.Column("groupid");
                                                                });
                                idmap.Property(x => x.login, map =>
                                                                {
                                                                    map.Column("login");
                                                                    map.Length(450);
                                                                });
                            });
        }
    }
}
