using System;
using System.ServiceModel;
using JetBrains.Annotations;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// An adaptor class that supports adding an IActiveSessionListener to a service proxy
    /// and then easily removing it when we do not want to keep using it.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ActiveSessionListener : IActiveSessionListener, IReconnectibleClient
    {
        /// <summary>
        /// Callbacks are not marshalled to a synchronization context and may run concurrently, so
        /// Listener can be called from several threads at once.
        /// </summary>
        public ActiveSessionListener() { }
        /// <summary>
        /// While Listener is null, events are dropped and UniqueClientId is null. Setting it to
        /// null detaches the listener without touching the proxy.
        /// </summary>
        public IActiveSessionListener Listener { [UsedImplicitly] get; [UsedImplicitly] set; }

        #region IActiveSessionListener Members

        public void HandleSessionEvent(SessionEventArgs[] args)
        {
            if (Listener != null)
                Listener.HandleSessionEvent(args);
        }

        #endregion

        #region IReconnectibleClient Members

        public string UniqueClientId
        {
            get { return Listener == null ? null : Listener.UniqueClientId; }
        }

        public void NotifyConnectedToService(Type serviceType)
        {
            if (Listener != null)
                Listener.NotifyConnectedToService(serviceType);
        }

        #endregion
    }
}
