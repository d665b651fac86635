/*
 * Static overloads that build WCFProxyFactory instances from a host name and port or from an
 * IPEndPoint. Overloads without a preset default to WCFHosterPreset.TcpBased, and host names are
 * first resolved through NetworkUtils.GetIPEndPoint. Every path ends in a WCFProxyFactory
 * constructor, which only stores the address and preset. No connection is made until a proxy is
 * requested from the factory.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [Obsolete]
    public static class WCFClientBuilder
    {
        public static WCFProxyFactory<T> CreateProxy<T>(string hostname, int wcfPort, string endPointName) where T : class
        {
            return CreateProxy<T>(hostname, wcfPort, endPointName, WCFHosterPreset.TcpBased);
        }

        public static WCFProxyFactory<T> CreateProxy<T>(string hostname, int wcfPort, string endPointName, WCFHosterPreset preset) where T : class
        {
            return CreateProxy<T>(NetworkUtils.GetIPEndPoint<T>(hostname, wcfPort), endPointName, preset);
        }

        public static WCFProxyFactory<T> CreateProxy<T>(IPEndPoint serviceLocation, string endPointName) where T : class
        {
            return CreateProxy<T>(serviceLocation, endPointName, WCFHosterPreset.TcpBased);
        }

        public static WCFProxyFactory<T> CreateProxy<T>(IPEndPoint serviceLocation, string endPointName, WCFHosterPreset preset) where T : class
        {
            return new WCFProxyFactory<T>(serviceLocation, endPointName, preset);
        }


        

        /// <summary>
        /// The parameter named tcpBased takes any preset and is passed through unchanged. The
        /// resulting factory's duplex proxies each create their own TCallback.
        /// </summary>
        public static WCFProxyFactory<T, TCallback> CreateDuplexProxy<T,TCallback>(string hostname, int port, string endPointName, WCFHosterPreset tcpBased) where T : class where TCallback : class, new()
        {
            return new WCFProxyFactory<T, TCallback>(NetworkUtils.GetIPEndPoint<T>(hostname, port), endPointName, tcpBased);
        }

        public static WCFProxyFactory<T, TCallback> CreateDuplexProxy<T, TCallback>(IPEndPoint serviceLocation, string endPointName, WCFHosterPreset tcpBased) where T : class where TCallback : class, new()
        {             
            return new WCFProxyFactory<T, TCallback>(serviceLocation, endPointName, tcpBased);
        }

        

        /// <summary>
        /// Builds one non-duplex, TcpBased factory per location, keeping list order; an empty list
        /// gives an empty list.
        /// </summary>
        public static List<WCFProxyFactory<T>> GetWCFService<T>(List<IPEndPoint> wcfLocations, string endPointName) where T : class
        {
            return wcfLocations.ConvertAll(loc => CreateProxy<T>(loc, endPointName));
        }

    }

}
