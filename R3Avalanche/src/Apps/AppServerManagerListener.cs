/*
 * Relays app-state changes received as a callback to the inner listener held in Listener, and
 * reports that listener's client id. Callbacks run off the synchronization context and may arrive
 * concurrently.
 */
using System;
using System.ServiceModel;
using R3.Avalanche.Plugin;
using R3.Avalanche.Types;

namespace R3.Avalanche.Apps {
	[CallbackBehavior( UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple )]
    public class AppServerManagerListener : IAppServerManagerListener, IReconnectibleClient
	{
		public IAppServerManagerListener Listener { get; set; }

		public void HandleAppStateChanged(AppStateChange change)
		{
			Listener.HandleAppStateChanged(change);
		}

		public string UniqueClientId
		{
			get
			{
                // Null until an inner listener is assigned.
                if (Listener == null)
                {
                    return null;
                }
				return Listener.UniqueClientId;
			}
		}

		public void NotifyConnectedToService(Type serviceType)
		{
		}
	}
}
