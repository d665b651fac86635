using System;
using System.Runtime.Remoting.Lifetime;

namespace R3.Avalanche.Types
{
	/// <summary>
	/// A remotable object whose remoting lease is renewed by its Sponsor. Until the Sponsor is set,
	/// renewals are granted for INITIALISATION_TIMEOUT from the lease's creation; after that, and
	/// once the Sponsor lets go, the object is released.
	/// </summary>
	public class SponsoredMarshalByRefObject : MarshalByRefObject
	{
		public static readonly TimeSpan DEFAULT_RENEWAL = TimeSpan.FromMinutes(2);
		public static readonly TimeSpan LONG_DEFAULT_RENEWAL = TimeSpan.FromMinutes(10);
		public static readonly TimeSpan INITIALISATION_TIMEOUT = TimeSpan.FromMinutes(1);

		[NonSerialized]
		private ISponsor sponsor;

		public ISponsor Sponsor
		{
			get { return sponsor; }
			set { sponsor = value; }
		}

		public override object InitializeLifetimeService()
		{
			var lease = (ILease)base.InitializeLifetimeService();
			if (lease.CurrentState == LeaseState.Initial)
			{
				lease.InitialLeaseTime = DEFAULT_RENEWAL;
				lease.RenewOnCallTime = DEFAULT_RENEWAL;
			}
			lease.Register(new LeaseSponsor(this));
			return lease;
		}

		/// <summary>
		/// Registered with the lease; hands each renewal request to the owner's Sponsor.
		/// </summary>
		private class LeaseSponsor : MarshalByRefObject, ISponsor
		{
			private readonly SponsoredMarshalByRefObject owner;
			private readonly DateTime initializeTimestamp = DateTime.UtcNow;

			public LeaseSponsor(SponsoredMarshalByRefObject owner)
			{
				this.owner = owner;
			}

			public override object InitializeLifetimeService()
			{
				return null;
			}

			public TimeSpan Renewal(ILease lease)
			{
				try
				{
					var ownerSponsor = owner.Sponsor;
					if (ownerSponsor == null)
					{
						return DateTime.UtcNow - initializeTimestamp < INITIALISATION_TIMEOUT ? INITIALISATION_TIMEOUT : TimeSpan.Zero;
					}
					return ownerSponsor.Renewal(lease);
				}
				catch (Exception e)
				{
					Console.WriteLine(e);
					return TimeSpan.Zero;
				}
			}
		}
	}
}
