/*
 * Persistent record of a timestamped free-text event for one agent, together with its NHibernate
 * mapping.
 */
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;


namespace R3.Avalanche.Cloud{


	public class CloudEventLog
	{

		public Guid UniqueId { get; set; }
		public string AgentId { get; set; }
		public DateTime Timestamp { get; set; }
		public string Description { get; set; }

        /// <summary>
        /// Parameterless constructor for NHibernate, which needs one to materialise rows.
        /// </summary>
        protected CloudEventLog() { }

        public CloudEventLog(string agentId, DateTime timestamp, string description) : this()
		{
			AgentId = agentId;
			Timestamp = timestamp;
			Description = description;
		}
	}

	#region NHibernate Mapping
	public class CloudEventLogMapping : ClassMapping<CloudEventLog>
	{
		public CloudEventLogMapping()
		{
			// GuidComb makes NHibernate assign UniqueId when the entity is saved, so the
			// constructors leave it empty.
			Id(x => x.UniqueId, idmap => idmap.Generator(Generators.GuidComb));

			Property(x => x.AgentId, map => { 
				map.Index("idx__cloudeventlog_agentId");
				map.Length(450);
			});
			Property(x => x.Timestamp);
			Property(x => x.Description);
		}
	}
	#endregion

}
