/*
 * Relays session events to another IActiveSessionListener: UniqueClientId is read straight from
 * the wrapped target, and HandleSessionEvent passes the target's handler to
 * GuiAction.DoWithoutBlocking instead of calling it directly. The invoker given to the constructor
 * is stored alongside the target.
 */
using System;
using R3.Avalanche.Utils;
using System.ComponentModel;

namespace R3.Avalanche.Types
{
    public class SessionEventProxy: MarshalByRefObjectPersistent, IActiveSessionListener, IReconnectibleClient
    {
        private IActiveSessionListener target;
        private ISynchronizeInvoke invoker;

        public SessionEventProxy(ISynchronizeInvoke invoker, IActiveSessionListener target)
        {
            this.invoker= invoker;
            this.target = target;
        }

        #region IActiveSessionListener Members

        public string UniqueClientId
        {
            get
            {
                return target.UniqueClientId;
            }
        }

        public void NotifyConnectedToService( Type serviceType )
        {
        }

        public void HandleSessionEvent( SessionEventArgs[] args )
        {
            // The args array is handed to the target as received, without being copied.
            GuiAction.DoWithoutBlocking(() =>
                target.HandleSessionEvent(args)
                );
        }

        #endregion
    }
}
