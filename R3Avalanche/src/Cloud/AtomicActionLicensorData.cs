/*
 * Persistent form of the single lease row, mapped by NHibernate with an assigned id so that every
 * instance uses the fixed key SINGLETON_ID.
 */
using System;
using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace R3.Avalanche.Cloud
{
	public class AtomicActionLicensorData
	{
		public static readonly Guid SINGLETON_ID = Guid.Empty;
		public static readonly TimeSpan LOCK_HOLDING_INTERVAL = TimeSpan.FromMinutes(5);
		public AtomicActionLicensorData()
		{
			SingletonId = SINGLETON_ID;
			// A new row starts with an expired-looking lease, so the first refresh can claim it.
			HolderTimestamp = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
		}

		/// <summary>
		/// The members are virtual so that NHibernate can proxy them.
		/// </summary>
		public virtual Guid SingletonId { get; set; }
		public virtual Guid HolderId { get; set; }
		public virtual DateTime HolderTimestamp { get; set; }
	}

	public class AtomicActionLicensorDataMap : ClassMapping<AtomicActionLicensorData>
	{
		public AtomicActionLicensorDataMap()
		{
			this.Id(
				x => x.SingletonId,
				map => map.Generator(Generators.Assigned)
			);

			this.Property(x => x.HolderId);
			this.Property(x => x.HolderTimestamp);
		}
	}
}
