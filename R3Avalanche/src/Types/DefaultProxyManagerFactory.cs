/*
 * Builds a DefaultProxyManager from the given service reference, callback object and connection
 * logic, passing each one through as received.
 */
namespace R3.Avalanche.Types
{
    public class DefaultProxyManagerFactory : IProxyManagerFactory
    {
        public IProxyManager<TService> CreateProxyManager<TService, TCallback>(WCFServiceReference serviceReference, TCallback callbackObject, IWcfConnectionLogic connectionLogic)
            where TService : class where TCallback : class
        {
            return new DefaultProxyManager<TService, TCallback>(serviceReference, callbackObject, connectionLogic);
        }
    }
}
