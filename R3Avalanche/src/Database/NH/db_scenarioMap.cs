/*
 * Maps the db_scenario entity onto the "scenario" table using NHibernate's mapping-by-code, where
 * each row holds one version of a scenario. The constructor only records column, key and index
 * metadata. NHibernate reads that metadata when the mapping is compiled into its configuration,
 * and nothing here runs a query itself.
 */
using System;
using System.Linq;

using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using Autofac;
using System.Data.SQLite;

using R3.Avalanche.SimTypes;
using R3.Avalanche.Types;

namespace R3.Avalanche.Database.NH
{
    public class db_scenarioMap : ClassMapping<R3.Avalanche.SimTypes.db_scenario>
    {
        public db_scenarioMap()
        {
            Table("scenario");
            // The key pairs scenarioid with vernumber, so one scenario id appears in several rows,
            // one per version, and loading a single row needs both values.
            ComposedId(idmap =>
                {
                    idmap.Property(x => x.scenarioid, map => map.Column("id"));
                    idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
                });

            // Index names given here and on groupmode, locked and versionuniqueid only take effect
            // when NHibernate generates the schema from this mapping.
            Property(x => x.active, map => { map.Column("active"); map.Index("db_scenario_idx__active"); } );
            Property(x => x.category, map => map.Column("category"));
            Property(x => x.contentsyncinfo, map => map.Column("contentsyncinfo"));
            Property(x => x.created, map => map.Column("created"));
            Property(x => x.creator, map => map.Column("creator"));
            Property(x => x.description, map => map.Column("description"));
            Property(x => x.exerciseaim, map => map.Column("exerciseaim"));
            Property(x => x.exerciseobjectives, map => map.Column("exerciseobjectives"));
            Property(x => x.exercisescope, map => map.Column("exercisescope"));
            Property(x => x.features, map => map.Column("features"));
            Property(x => x.groupmode, map => { map.Column("groupmode"); map.Index("db_scenario_idx__groupmode"); } );
            Property(x => x.hiddendesc, map => map.Column("hiddendesc"));
            Property(x => x.imagedata, map => map.Column("imagedata"));
            Property(x => x.locked, map => { map.Column("locked"); map.Index("db_scenario_idx__locked"); } );
            Property(x => x.name, map => map.Column("name"));
            Property(x => x.playersettings, map => map.Column("playersettings"));
            Property(x => x.scenariotype, map => map.Column("scenariotype"));
            Property(x => x.sharingenabled, map => map.Column("sharingenabled"));
            Property(x => x.starttime, map => map.Column("starttime"));
            Property(x => x.startupscript, map => map.Column("startupscript"));
            Property(x => x.verdate, map => map.Column("verdate"));
            Property(x => x.versynopsis, map => map.Column("versynopsis"));
            // This value is computed by a subquery on every read rather than stored, so it is
            // read-only. NHibernate qualifies the bare id with the outer row's alias, while S.id
            // belongs to the inner scan. For rows of id 7 with versions 1, 2 and 3, every one of
            // them reads a latestversion of 3.
            Property(x => x.latestversion, map => map.Formula("(SELECT MAX(S.vernumber) FROM scenario S WHERE S.id = id GROUP BY S.id)"));
            Property(x => x.duration, map => map.Column("duration"));
            Property(x => x.lastmodifiedtime, map => map.Column("lastmodifiedtime"));
            Property(x => x.source, map => map.Column("source")); 
            Property(x => x.scenariouniqueid, map => map.Column("scenariouniqueid"));
            Property(x => x.versionuniqueid, map => { map.Column("versionuniqueid"); map.Index("db_scenario_idx__versionuniqueid"); });
        }
    }
}
