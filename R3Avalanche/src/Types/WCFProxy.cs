/*
 * Wraps a WCF contract T either as a local object used directly or as a client channel opened from
 * an address and preset. A WCFProxyFactory holds either that address and preset or a pair of
 * prebuilt direct proxies, and its New methods return the shared direct proxy or a fresh remote
 * WCFProxy. The one-argument classes fix TCallback to object, which marks a non-duplex proxy with
 * no callback. Dispose closes a remote channel, falling back to Abort when that fails.
 */
using System;
using System.Net;
using System.ServiceModel;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	[Serializable]
	public class WCFProxy<T> : WCFProxy<T, object> where T : class
	{
		public WCFProxy(T directObject) : base(directObject) {
		}

		public WCFProxy(WCFProxyFactory<T, object> factory) : base(factory) {
		}
	}

	[Serializable]
    public class WCFProxy<T, TCallback> : IDisposable where T : class where TCallback : class, new()
    {
        T remoteProxy;
        T directProxy;

		public TCallback CallbackObject { get; private set; }


        public WCFProxyFactory<T, TCallback> Factory { get; private set; }

        /// <summary>
        /// Factory stays null here, which makes Object return the wrapped instance; a null object
        /// gives a proxy whose Object is null.
        /// </summary>
        public WCFProxy(T directObject)
        {
            this.directProxy = directObject;
            if (directObject == null) return;
            Devel.LogInfo ("Creating direct proxy to object of type {0}", directObject.GetType().Name);
        }

        public WCFProxy(WCFProxyFactory<T, TCallback> factory)
        {
            Devel.LogInfo("Creating proxy to object hosted at {0} with callback", factory.ServiceAddress);
            Factory = factory;
			// In the non-duplex case TCallback is object, so the instance made here is discarded
			// and null is passed as the callback.
			var callback= new TCallback();
			
            if (typeof(TCallback) == typeof (object))
				callback = null;

            remoteProxy = ChannelFactoryUtils.CreateNewClientChannel<T, TCallback>(factory.ServiceAddress, factory.Preset, callback);
			this.CallbackObject = callback;
            Devel.LogInfo("Proxy was created and the callback is an object of type {0}", callback == null ? "<null>" : callback.GetType().Name);
        }

        public T Object 
		{
			get 
			{
				// Only the remote constructor sets Factory, so it decides which field is returned.
				if (Factory != null)
				{
					return this.remoteProxy;
				}
				else
				{
					return directProxy;
				}
			}
		}


		public void Dispose()
		{
			Devel.LogInfo("Disposing WCFProxy to remote service");
			// For a direct proxy remoteProxy is null, so nothing is closed.
			if (remoteProxy as IClientChannel != null)
			{
				var channel = remoteProxy as IClientChannel;
				// Close on a faulted channel would throw, so Abort is used instead. Communication
				// or timeout errors from Close likewise fall back to Abort.
				if (channel.State == CommunicationState.Faulted)
				{
					channel.Abort();
				}
				else
				{
					try
					{
						channel.Close();
					}
					catch (CommunicationException)
					{
						channel.Abort();
					}
					catch (TimeoutException)
					{
						channel.Abort();
					}
				}
			}
		}
    }

    [Serializable]
    //generic class for storing WCF service references so they can be reaccessed later if needed
	public class WCFProxyFactory<T> : WCFProxyFactory<T, object> where T : class
	{
		public WCFProxyFactory(T directObject) : base(directObject) {
		}

		public WCFProxyFactory(IPEndPoint serviceLocation, string endPointName, WCFHosterPreset preset) : base (serviceLocation, endPointName, preset) {
		}

		public WCFProxyFactory(string serviceAddress, WCFHosterPreset preset) : base (serviceAddress, preset) {
		}
	}

	[Serializable]
    public class WCFProxyFactory<T, TCallback> where T : class where TCallback : class, new()
    {
		WCFProxy<T, TCallback> directDuplexProxy;
		WCFProxy<T> directProxy;

        public string ServiceAddress { get; private set; }

        public WCFHosterPreset Preset { get; private set; }

        /// <summary>
        /// Both proxies wrap the same object and are returned on every New call, so callers share
        /// them. ServiceAddress stays null.
        /// </summary>
        public WCFProxyFactory(T directObject)
        {
            directDuplexProxy = new WCFProxy<T,TCallback>(directObject);
            directProxy = new WCFProxy<T>(directObject);
        }

        /// <summary>
        /// WCFUtils turns the preset, the endpoint's IP and port, and the endpoint name into an
        /// address string, which the string constructor then stores.
        /// </summary>
        public WCFProxyFactory(IPEndPoint address, string endPointName, WCFHosterPreset preset) : this(WCFUtils.GetWCFAddress(preset, address.Address.ToString(), address.Port, endPointName), preset)
        {
        }

        public WCFProxyFactory(string serviceAddress, WCFHosterPreset preset)
        {
            this.ServiceAddress = serviceAddress;
            this.Preset = preset;
        }

        public WCFProxy<T, TCallback> NewDuplexProxy()
        {
            // A factory built around a local object returns its one shared proxy; otherwise each
            // call opens a new channel.
            if (directDuplexProxy != null) return directDuplexProxy;

            return new WCFProxy<T, TCallback>(this);
        }

        public WCFProxy<T> NewProxy()
        {
            if (directProxy != null) return directProxy;

            WCFProxyFactory<T, object> nonDuplexFactory = this as WCFProxyFactory<T, object>;
            // A non-duplex proxy needs this factory with object as TCallback, so a duplex factory
            // fails this check and throws.
            if ((this is WCFProxyFactory<T, object>) == false) throw new ArgumentException("You can't use duplex factory to create non-duplex proxy.");
            
            return new WCFProxy<T>(nonDuplexFactory);
        }

        public void NotifyFaultyChannel()
        {
            // Passes this factory's address and preset to ChannelFactoryUtils so it can handle the
            // reported channel failure.
            ChannelFactoryUtils.NotifyFaultyChannel<T>(ServiceAddress, Preset);
        }
    }
}
