using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Data;
using System.Diagnostics;
using System.Linq.Expressions;
using FluentMigrator;
using NHibernate;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;
using R3.Avalanche.Database.NH.Utils;

namespace R3.Avalanche.Database.NH.Migrations
{
	/// <summary>
	/// Add field to support Optimistic Concurrency
	/// 1) Added field LastMofiedTime to Scenario
	/// </summary>
	[Migration(201604130021, TransactionBehavior.None)]
	public class Migration20To21 : DatabaseMigration
	{
		public int VersionFrom { get { return 20; } }
		public int VersionTo { get { return 21; } }
		public string TargetVersionNickname { get { return "4.0a"; } }
		
		public override void Up()
		{
			if (AppMigrationSettings.LegacyStorageVersion >= VersionTo) return;
			
			Create.Column("lastmodifiedtime").OnTable("scenario").AsDouble().Nullable();
			Execute.WithConnection(migrateUp);
			Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(VersionTo, DateTime.Now));
		}

		#region Put NHibernate mappings and migration code that needs nhibernate here...

		/// <summary>
		/// Migrates up
		/// </summary>
		private void migrateUp(IDbConnection databaseConnection, IDbTransaction dbTransaction)
		{
			SetMappings(
				new List<Type>()
				{
					typeof(DbScenario201604130021Map),
				});

			AppMigrationSettings.Announcer.Say("Updating scenarios to version " + VersionTo);
			MigrateNhibernateEntitiesOfTypeWithAction2<DbScenario201604130021>(databaseConnection, dbTransaction, migrateScenariosUp);
		}

		
		#endregion

		#region Migration Specific Code for Scenarios

		private void migrateScenariosUp(ISession session, DbScenario201604130021 scenario)
		{
			// copy the date as beginning of migration
			scenario.lastmodifiedtime = scenario.verdate;
			session.Update(scenario);
		}

		#endregion

		/// <summary>
		/// Downs this instance.
		/// </summary>
		public override void Down()
		{
		}

		#region NHibernate Mappings...

		/// <summary>
		/// Scenario Entity - mapping belongs to Migration20To21 class.
		/// </summary>
		/// <remarks>May change with each version</remarks>
		public class DbScenario201604130021 : IEquatable<DbScenario201604130021>
		{
			public virtual int scenarioid { get; set; }
			public virtual int vernumber { get; set; }
			public virtual double verdate { get; set; }
			public virtual double lastmodifiedtime { get; set; }

			public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator ==(DbScenario201604130021 left, DbScenario201604130021 right) { return Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator !=(DbScenario201604130021 left, DbScenario201604130021 right) { return !Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			static bool EqualsInternal(DbScenario201604130021 left, DbScenario201604130021 right)
			{
				if (left.scenarioid != right.scenarioid) return false;
				if (left.vernumber != right.vernumber) return false;
				return true;
			}

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			public virtual bool Equals(DbScenario201604130021 other)
			{
				if (Object.ReferenceEquals(null, other)) return false;
				if (Object.ReferenceEquals(this, other)) return true;
				return EqualsInternal(this, other);
			}

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			public override bool Equals(Object obj)
			{
				if (Object.ReferenceEquals(null, obj)) return false;
				if (Object.ReferenceEquals(this, obj)) return true;
				if (this.GetType() != obj.GetType()) return false;
				return EqualsInternal(this, (DbScenario201604130021)obj);
			}
		}

		public class DbScenario201604130021Map : ClassMapping<DbScenario201604130021>
		{
			public DbScenario201604130021Map()
			{
				Table("scenario");
				ComposedId(
					idmap =>
					{
						idmap.Property(x => x.scenarioid, map => map.Column("id"));
						idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
					});
				Property(x => x.verdate);
				Property(x => x.lastmodifiedtime);
			}
		}

		#endregion
	}
}
