/*
 * Holds the WCF pieces one hosted engine uses: a multi-hoster, a wrapper created for T, and a
 * reference produced by publishing the wrapper's proxy over TCP with TCallback as the callback
 * contract. Dispose releases only the hoster.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using System;
using System.Runtime.Remoting;

namespace R3.Avalanche.Cloud.HosterBaseComponents
{
    public class HosterBaseCloudNodeEngineData<T, TCallback> : IDisposable
        where T : class
        where TCallback : class
    {
        public WCFMultiHoster WcfPublisher { get; private set; }
        public WrapperProxy<T> HostingWrapperProxy { get; private set; }
        public AsyncVariable<WCFServiceReference> HostingReference { get; private set; }

        public HosterBaseCloudNodeEngineData()
        {
            this.WcfPublisher = new WCFMultiHoster();
            this.HostingWrapperProxy = WCFUtils.CreateWCFWrapperHostingFor<T>();
            // The publish call is handed to an AsyncVariable instead of running here. The lambda
            // reads WcfPublisher at the moment it runs.
            this.HostingReference = new AsyncVariable<WCFServiceReference>(() => { return WcfPublisher.PublishService<T, TCallback>(HostingWrapperProxy.Proxy, WCFHosterPreset.TcpBased); });
        }

        public void Dispose()
        {
            if (this.WcfPublisher != null)
            {
                this.WcfPublisher.Dispose();
                this.WcfPublisher = null;
            }
        }
    }
}
