/*
 * Maps sessions to the "session" table for NHibernate. The application supplies the id, each
 * session links to a scenario snapshot and to a versioned scenario, and the other properties map
 * to same-named columns, several of them indexed for filtering.
 */
using System.Linq;
using FluentMigrator;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH
{
    public class db_sessionMap : ClassMapping<db_session>
    {
        public db_sessionMap()
        {
            Table("session");

            // With the Assigned generator, NHibernate never creates the id, so it must be set
            // before the session is saved.
            Id(x => x.id, map => {
                map.Column("id");
                map.Generator(Generators.Assigned);
            }
            );

            ManyToOne(x => x.scenariosnapshot, map =>
            {
                map.Column("scenariosnapshotid");
                // Cascade.All carries saves, updates and deletes of a session through to its
                // snapshot, so deleting a session also deletes the snapshot it references.
                map.Cascade(Cascade.All);
            });

            ManyToOne(x => x.scenario, map =>
            {
                // The scenario reference spans two columns, id then version, so the referenced
                // scenario's identifier must have two parts in this order.
                map.Columns(cmap => { cmap.Name("scenarioid");cmap.Index("db_session_details_idx__scenarioid"); },
                    cmap => { cmap.Name("scenariover");cmap.Index("db_session_details_idx__scenariover");});
            });

            Property(x => x.assessed, map => map.Column("assessed"));
            Property(x => x.caption, map => map.Column("caption"));
            Property(x => x.created, map => map.Column("created"));
            Property(x => x.creator, map => { map.Column("creator");map.Length(450);map.Index("db_session_details_idx__creator"); });
            Property(x => x.description, map => map.Column("description"));
            Property(x => x.duration, map => map.Column("duration"));
            Property(x => x.groupsession, map => map.Column("groupsession"));
            Property(x => x.modified, map => map.Column("modified"));            
            Property(x => x.peopleinvolved, map => map.Column("peopleinvolved"));
            Property(x => x.roleassignments, map => map.Column("roleassignments"));
            Property(x => x.state, map => { map.Column("state");map.Index("db_session_details_idx__state"); });
            Property(x => x.scenariotype, map => { map.Column("scenariotype");map.Index("db_session_details_idx__scenariotype"); });
            Property(x => x.trashed, map => map.Column("trashed"));
            // Lazy means these lock-data columns are fetched only when the property is first read,
            // not with the rest of the row.
            Property(x => x.assessinglockdata, map => { map.Column("assessinglockdata");map.Lazy(true);});
            Property(x => x.debriefinglockdata, map => { map.Column("debriefinglockdata"); map.Lazy(true); });
        }
    }
}
