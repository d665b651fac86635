/*
 * Maps db_usergroup onto the usergroup table. Each row is keyed by a group id that the application
 * assigns, and each group name must be unique.
 */
namespace R3.Avalanche.Database.NH
{
    using System;
    using NHibernate;
    using NHibernate.Mapping.ByCode;
    using NHibernate.Mapping.ByCode.Conformist;
    using R3.Avalanche.SimTypes;
    using R3.Avalanche.Types;

    public class db_usergroupMap : ClassMapping<db_usergroup>
    {
        public db_usergroupMap()
        {
            Table("usergroup");
            // This is an assigned string key of up to 450 characters, so it must be set before the
            // group is saved.
            Id(x => x.groupid, map =>
                                    {
                                        map.Generator(Generators.Assigned);
                                        map.Column("groupid");
                                        map.Length(450);
                                    });
            Property(x => x.groupname, map =>
                                        {
                                            map.Column("groupname");
                                            map.Length(450);
                                            // When NHibernate generates the schema, this adds a
                                            // unique constraint, so inserting a second group with
                                            // an existing name fails in the database.
                                            map.Unique(true);
                                            map.Index("db_usergroup_idx__groupname");
                                        });

        }
    }
}
