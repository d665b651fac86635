/*
 * A WCF callback object whose client id comes from an inner Listener; callbacks may run
 * concurrently and outside any synchronization context.
 */
using System;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode =ConcurrencyMode.Multiple)]
	public class SimArenaListener : ISimArenaListener, IReconnectibleClient
	{
		public ISimArenaListener Listener { get; set; }

		public string UniqueClientId
		{
			get
			{
				if (Listener == null) return null;
				return Listener.UniqueClientId;
			}
		}

		public void NotifyConnectedToService(Type serviceType)
		{
		}
	}
}
