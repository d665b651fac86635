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
	/// Version 4.0b: Convert from local timestamp to supporting UTC on some fields
	/// - Set lastmodifiedtime and verdate to UTC format from local format
	/// - Set scenario.created to UTC format from local format
	/// - Set session.created and session.modified to UTC format from local format
	/// - Set file.timestamp to UTC format from local format
	/// - Set competency date to UTC format from local format
	/// </summary>
	[Migration(201604130022, TransactionBehavior.None)]
	public class Migration21To22 : DatabaseMigration
	{
		public int VersionFrom { get { return 21; } }
		public int VersionTo { get { return 22; } }
		public string TargetVersionNickname { get { return "4.0b"; } }

		public override void Up()
		{
			if (AppMigrationSettings.LegacyStorageVersion >= VersionTo) return;

			Execute.WithConnection(migrateUp);
			Execute.WithConnection((connection, transaction) => AppMigrationSettings.LegacyStorageVersionService.UpdateStorageVersion(VersionTo, DateTime.Now));
		}

		#region Put NHibernate mappings and migration code that needs nhibernate here...

		/// <summary>
		/// Migrates up
		/// </summary>
		private void migrateUp(IDbConnection dbConnection, IDbTransaction dbTransaction)
		{
			SetMappings(
				new List<Type>()
				{
					typeof(DbScenario201604130022Map), 
					typeof(DbSession201604130022Map), 
					typeof(DbSubmission201604130022Map), 
					typeof(DbCompetency201604130022Map), 
					typeof(DbContent201604130022Map),
				});

			AppMigrationSettings.Announcer.Say("Updating scenarios to version " + VersionTo);
			MigrateNhibernateEntitiesOfTypeWithAction2<DbScenario201604130022>(dbConnection, dbTransaction, migrateScenariosUp);
			
			AppMigrationSettings.Announcer.Say("Updating results to version " + VersionTo);
			MigrateNhibernateEntitiesOfTypeWithAction2<DbSession201604130022>(dbConnection, dbTransaction, migrateSessionsUp);
			
			AppMigrationSettings.Announcer.Say("Updating files to version " + VersionTo);
			MigrateNhibernateEntitiesOfTypeWithAction2<DbFile201604130022>(dbConnection, dbTransaction, migrateFilesUp);

			AppMigrationSettings.Announcer.Say("Updating settings to version " + VersionTo);
			MigrateNhibernateEntitiesOfTypeWithAction2<DbCompetency201604130022>(dbConnection, dbTransaction, migrateCompetenciesUp);
		}

		#endregion

		#region Migration Specific Code for Competencies

		private void migrateCompetenciesUp(ISession session, DbCompetency201604130022 competency)
		{
			competency.date = convertLocalToUtcTime(competency.date);
			session.Update(competency);
		}

		#endregion

		#region Migration Specific Code for Files

		private void migrateFilesUp(ISession session, DbFile201604130022 file)
		{
			file.timestamp = convertLocalToUtcTime(file.timestamp);
			session.Update(file);
		}

		#endregion

		#region Migration Specific Code for Results

		private void migrateSessionsUp(ISession session, DbSession201604130022 avsession)
		{
			avsession.created = convertLocalToUtcTime(avsession.created);
			avsession.modified = convertLocalToUtcTime(avsession.modified);
			session.Update(avsession);
		}


		#endregion

		#region Migration Specific Code for Scenarios

		private void migrateScenariosUp(ISession session, DbScenario201604130022 scenario)
		{
			scenario.created = convertLocalToUtcTime(scenario.created);
			scenario.lastmodifiedtime = convertLocalToUtcTime(scenario.lastmodifiedtime);
			scenario.verdate = convertLocalToUtcTime(scenario.verdate);
			session.Update(scenario);
		}

		#endregion

		/// <summary>
		/// Downs this instance.
		/// </summary>
		public override void Down()
		{
		}

		#region Migration Utilities...

		private static double convertLocalToUtcTime(double dbLocalTime)
		{
			var dt = DateTime.FromOADate(dbLocalTime);
			return dt.ToUniversalTime().ToOADate();
		}

		#endregion 

		#region NHibernate Mappings...

		#region Scenario - mapping belongs to Migration21To22

		public class DbScenario201604130022Map : ClassMapping<DbScenario201604130022>
		{
			public DbScenario201604130022Map()
			{
				Table("scenario");
				ComposedId(
					idmap =>
					{
						idmap.Property(x => x.scenarioid, map => map.Column("id"));
						idmap.Property(x => x.vernumber, map => map.Column("vernumber"));
					});
				Property(x => x.created);
				Property(x => x.verdate);
				Property(x => x.lastmodifiedtime);
			}
		}

		/// <summary>
		/// Scenario Entity - mapping belongs to Migration21To22 class.
		/// </summary>
		/// <remarks>May change with each version</remarks>
		public class DbScenario201604130022 : IEquatable<DbScenario201604130022>
		{
			public virtual int scenarioid { get; set; }
			public virtual int vernumber { get; set; }
			public virtual double created { get; set; }
			public virtual double verdate { get; set; }
			public virtual double lastmodifiedtime { get; set; }

			public override int GetHashCode() { return (scenarioid * 397) ^ vernumber; }
			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator ==(DbScenario201604130022 left, DbScenario201604130022 right) { return Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator !=(DbScenario201604130022 left, DbScenario201604130022 right) { return !Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			static bool EqualsInternal(DbScenario201604130022 left, DbScenario201604130022 right)
			{
				if (left.scenarioid != right.scenarioid) return false;
				if (left.vernumber != right.vernumber) return false;
				return true;
			}

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			public virtual bool Equals(DbScenario201604130022 other)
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
				return EqualsInternal(this, (DbScenario201604130022)obj);
			}
		}

		#endregion

		#region Session - mapping belongs to Migration21To22

		public class DbSession201604130022Map : ClassMapping<DbSession201604130022>
		{
			public DbSession201604130022Map()
			{
				Table("session");
				Id(x => x.id, map =>
				{
					map.Column("id");
					map.Generator(Generators.Assigned);
				});
				Property(x => x.created);
				Property(x => x.modified);
			}
		}

		/// <summary>
		/// Session Entity - mapping belongs to other class.
		/// </summary>
		/// <remarks>May change with each version</remarks>
		public class DbSession201604130022
		{
			public virtual int id { get; set; }
			public virtual double created { get; set; }
			public virtual double modified { get; set; }
		}

		#endregion

		#region Content/Submission - mapping belongs to Migration21To22

		public class DbFile201604130022 
		{
			public virtual string id { get; set; }
			public virtual double timestamp { get; set; }
		}

		public class DbSubmission201604130022 : DbFile201604130022
		{
			
		}

		public class DbContent201604130022 : DbFile201604130022
		{
		}

		public class DbContent201604130022Map : ClassMapping<DbContent201604130022>
		{
			public DbContent201604130022Map()
			{
				Table("content");
				Id(x => x.id, map =>
				{
					map.Generator(Generators.Assigned);
					map.Column("id");
				});
				Property(x => x.timestamp);
			}
		}

		public class DbSubmission201604130022Map : ClassMapping<DbSubmission201604130022>
		{
			public DbSubmission201604130022Map()
			{
				Table("submission");
				Id(x => x.id, map =>
				{
					map.Generator(Generators.Assigned);
					map.Column("id");
				});
				Property(x => x.timestamp);
			}
		}

		#endregion

		#region Competency - mapping belongs to Migration21To22

		/// <summary>
		/// DbCompetency201604130022 Record
		/// </summary>
		public class DbCompetency201604130022 : IEquatable<DbCompetency201604130022>
		{
			public virtual int sessionid { get; set; }
			public virtual double date { get; set; }
			public virtual string login { get; set; }
			public override int GetHashCode() { return (sessionid * 397) ^ (login != null ? login.GetHashCode() : 0); }
			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator ==(DbCompetency201604130022 left, DbCompetency201604130022 right) { return Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()] public static bool operator !=(DbCompetency201604130022 left, DbCompetency201604130022 right) { return !Object.Equals(left, right); }

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			static bool EqualsInternal(DbCompetency201604130022 left, DbCompetency201604130022 right)
			{
				if (left.sessionid != right.sessionid) return false;
				if (!Object.Equals(left.login, right.login)) return false;
				return true;
			}

			[GeneratedCode("Equals.Fody", "1.6.2.0"), DebuggerNonUserCode()]
			public virtual bool Equals(DbCompetency201604130022 other)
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
				return EqualsInternal(this, (DbCompetency201604130022)obj);
			}
		}

		public class DbCompetency201604130022Map : ClassMapping<DbCompetency201604130022>
		{
			public DbCompetency201604130022Map()
			{
				Table("competency");
				ComposedId(
					idmap =>
					{
						idmap.Property(x => x.sessionid, map => map.Column("sessionid"));
						idmap.Property(x => x.login, map =>
						{
							map.Column("login");
							map.Length(450);
						});
					});
				Property(x => x.date);
			}
		}
		#endregion

		#endregion
	}
}
