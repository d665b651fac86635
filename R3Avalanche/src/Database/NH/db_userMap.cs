/*
 * Maps db_user onto the users table. Each property is stored in a column of the same name, and
 * rows are keyed by login.
 */
namespace R3.Avalanche.Database.NH
{
    using NHibernate;
    using NHibernate.Mapping.ByCode;
    using NHibernate.Mapping.ByCode.Conformist;
    using R3.Avalanche.SimTypes;
    using R3.Avalanche.Types;

    public class db_userMap : ClassMapping<db_user>
    {
        public db_userMap()
        {
            Table("users");
            // The login is the primary key and is assigned by the application, so it must be set
            // before the first save, and no two users can share one.
            Id(x => x.login, idmap => { idmap.Generator(Generators.Assigned); idmap.Column("login"); });
            Property(x => x.defaultrole, map => { map.Column("defaultrole"); });
            Property(x => x.deletable, map => { map.Column("deletable"); });
            Property(x => x.emailaddress, map => { map.Column("emailaddress"); });
            Property(x => x.firstname, map => { map.Column("firstname"); });
            Property(x => x.lastname, map => { map.Column("lastname"); });
            Property(x => x.notes, map => { map.Column("notes"); });
            // The value is stored exactly as the entity holds it, because this mapping applies no
            // conversion to it.
            Property(x => x.password, map => { map.Column("password"); });
            Property(x => x.permissions, map => { map.Column("permissions"); });
            Property(x => x.phonenumber, map => { map.Column("phonenumber"); });
            Property(x => x.disabled, map => { map.Column("disabled"); });
            Property(x => x.username, map => { map.Column("username"); });
            Property(x => x.providersourcetype, map => { map.Column("providersourcetype"); });
            Property(x => x.providersourceid, map => { map.Column("providersourceid"); });
        }
    }
}
