using System;
using System.ServiceModel;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Lifetime scope registration allows us to put one of these in 
    /// to make sure that we have exactly one for each service type that we might use
    /// </summary>
    public interface IProxyManagerFactory
    {
        /// <summary>
        /// Both type arguments must be reference types; value types are rejected at compile time.
        /// </summary>
        IProxyManager<TService> CreateProxyManager<TService, TCallback>(WCFServiceReference serviceReference, TCallback callbackObject, IWcfConnectionLogic connectionLogic) where TService : class where TCallback : class;
    }

    public interface IProxyManager<TService> where TService : class
    {
        TService CreateProxy();

        /// <summary>
        /// Three separate events, so a lost connection can be told apart from a deliberate close.
        /// </summary>
        event Action OnConnectionEstablished;
        event Action OnConnectionLost;
        event Action OnConnectionClosed;

        void Shutdown();
    }

}
