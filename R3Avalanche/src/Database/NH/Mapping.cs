/*
 * Maps three entity types to the scenariosnapshot, content and contentusage tables using
 * NHibernate's by-code mapping. Snapshots and content rows keep keys set by the caller, while
 * contentusage rows get a generated Guid. Usage rows point at one content row and, through a
 * two-column key, at a scenario-user record. Snapshots point at a scenario through a two-column
 * key too.
 */
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Database.NH
{
	public class db_scenariosnapshotMap : ClassMapping<db_scenariosnapshot>
	{
		public db_scenariosnapshotMap()
		{
			Table("scenariosnapshot");
			Id(x => x.id, map =>
			{
				// With the Assigned generator NHibernate never makes an id, so the caller must set
				// id before saving a snapshot.
				map.Generator(Generators.Assigned);
				map.Column("id");
			});

			// The two columns pair up in order with the parts of the scenario's composite key, so
			// swapping them would join on the wrong values. Each column gets its own index.
			ManyToOne(x => x.scenario, map => map.Columns(
				cmap => { cmap.Name("scenarioid"); cmap.Index("db_scenariosnapshot_idx__scenarioid");	},
				cmap => { cmap.Name("scenariover"); cmap.Index("db_scenariosnapshot_idx__scenariover"); }
				)
			);

			Property(x => x.scenariouniqueid, map => map.Column("scenariouniqueid"));
			Property(x => x.versionuniqueid, map => map.Column("versionuniqueid"));
			Property(x => x.category, map => map.Column("category"));
			Property(x => x.created, map => map.Column("created"));
			Property(x => x.creator, map => map.Column("creator"));
			Property(x => x.creatorfullname, map => map.Column("creatorfullname"));
			Property(x => x.description, map => map.Column("description"));
			Property(x => x.exerciseaim, map => map.Column("exerciseaim"));
			Property(x => x.exerciseobjectives, map => map.Column("exerciseobjectives"));
			Property(x => x.exercisescope, map => map.Column("exercisescope"));
			Property(x => x.features, map => map.Column("features"));
			Property(x => x.groupmode, map => map.Column("groupmode"));
			Property(x => x.hiddendesc, map => map.Column("hiddendesc"));
			Property(x => x.name, map => map.Column("name"));
			Property(x => x.playersettings, map => map.Column("playersettings"));
			Property(x => x.scenariotype, map => map.Column("scenariotype"));
			Property(x => x.starttime, map => map.Column("starttime"));				
			Property(x => x.verdate, map => map.Column("verdate"));		
			Property(x => x.versynopsis, map => map.Column("versynopsis"));
			Property(x => x.duration, map => map.Column("duration"));
		}
	}

	public class db_contentMap : ClassMapping<db_content>
	{
		public db_contentMap()
		{
			Table("content");
			Id(x => x.id, map =>
			{
				map.Generator(Generators.Assigned);
				map.Column("id");
			});

			Property(x => x.category, map => map.Column("category"));
			Property(x => x.description, map => map.Column("description"));
			Property(x => x.duration, map => map.Column("duration"));
			// Besides the index, Length(450) sets the column width NHibernate uses when it
			// generates the schema.
			Property(x => x.md5hash, map =>
				{
					map.Column("md5hash");
					map.Index("db_content_idx__md5hash");
					map.Length(450);
				});
			Property(x => x.timestamp, map => map.Column("timestamp"));
			Property(x => x.type, map => map.Column("type"));
			Property(x => x.storefileinfo, map => map.Column("storefileinfo"));
			Property(x => x.datalength, map => map.Column("datalength"));
		}
	}

	public class db_contentusageMap : ClassMapping<db_contentusage>
	{
		public db_contentusageMap()
		{
			Table("contentusage");
			// Unlike the other two maps, NHibernate fills uid with a new Guid on save, so callers
			// need not set it.
			Id(x => x.uid, idmap => 
			{ 
				idmap.Column("uid"); 
				idmap.Generator(Generators.Guid); 
			});			

			// Adds a foreign key from the content usage to the content table
			ManyToOne(x => x.content, map =>
			{
				map.Column("content");
				// A usage row cannot be stored without a content reference.
				map.NotNullable(true);
				map.Index("db_contentusage_idx_content");
			});

			// The columns follow the same order rule as the snapshot mapping. With no NotNullable
			// here, a usage may have no scenario_user.
			ManyToOne(x => x.scenario_user, map => map.Columns(
				cmap => cmap.Name("scenarioid"),
				cmap => cmap.Name("vernumber")
				)
			);
		}
	}
}
