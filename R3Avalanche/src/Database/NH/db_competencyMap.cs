/*
 * Maps the db_competency entity onto the competency table for NHibernate. Each row is keyed by the
 * pair of session id and login instead of a generated id, so a login can hold at most one row per
 * session. The scenario is a reference to another entity, stored through a two-column foreign key,
 * and the other members are plain columns.
 */
namespace R3.Avalanche.Database.NH
{
    using System;
    using NHibernate;
    using NHibernate.Mapping.ByCode;
    using NHibernate.Mapping.ByCode.Conformist;
    using R3.Avalanche.SimTypes;
    using R3.Avalanche.Types;

    public class db_competencyMap : ClassMapping<db_competency>
    {
        public db_competencyMap()
        {
            Table("competency");

            // NHibernate treats these two properties together as the row's identity, so saving a
            // second row with the same session id and login clashes with the existing one instead
            // of adding a new row.
            ComposedId(idmap =>
                            {
                                idmap.Property(x => x.sessionid, map =>
                                                                {
                                                                    map.Column("sessionid");
                                                                });
                                idmap.Property(x => x.login, map =>
                                                                {
                                                                    map.Column("login");
                                                                    map.Length(450);
                                                                });
                            });
            // The two columns are matched by position to the scenario entity's key, so the id
            // column must stay first and the version column second. Each column gets its own
            // index, with the name given here, when NHibernate builds the schema.
            ManyToOne(x => x.scenario, map =>
                                        {
                                            map.Columns(cmap =>
                                                            {
                                                                cmap.Name("scenarioid");
                                                                cmap.Index("db_competency_idx__scenarioid");
                                                            },
                                                        cmap =>
                                                            {
                                                                cmap.Name("scenariover");
                                                                cmap.Index("db_competency_idx__scenariover");
                                                            });
                                        });
            Property(x => x.date, map =>
                                        {
                                            map.Column("date");
                                        });
            Property(x => x.competencyText, map =>
                                        {
                                            map.Column("competency");
                                        });
            Property(x => x.role, map =>
                                        {
                                            map.Column("role");
                                        });
            Property(x => x.notes, map =>
                                        {
                                            map.Column("notes");
                                        });
        }
    }
}
