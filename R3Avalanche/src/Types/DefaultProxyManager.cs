/*
 * Builds a WCF client proxy for one service from a stored service reference, optionally duplex
 * with a callback object, and turns channel-factory lifecycle and call failures into three events.
 * CreateProxy derives the address and binding from the reference's preset, configures the proxy
 * through the WcfClientProxyGenerator configurator, remembers the channel factory and attaches
 * handlers. Opened raises OnConnectionEstablished; Faulted, a lost-connection notice, or a
 * communication or timeout exception raise OnConnectionLost; Closed raises OnConnectionClosed.
 * Shutdown detaches factory handlers and does nothing until CreateProxy has stored a factory.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using R3.Avalanche.Utils;
using WcfClientProxyGenerator;

namespace R3.Avalanche.Types
{
    public class DefaultProxyManager<TService, TCallback> : IProxyManager<TService> where TService : class where TCallback : class
    {
        private readonly WCFServiceReference _serviceReference;
        private readonly IWcfConnectionLogic _connectionLogic;
        private TService _proxy;
        /// <summary>
        /// Assigned inside the configurator passed to WcfClientProxy.Create, so it refers to the
        /// factory of the most recently created proxy.
        /// </summary>
        private System.ServiceModel.Channels.IChannelFactory _channelFactory;

        private readonly WcfClientProxyGenerator.InstanceContext<TCallback> _callbackInstanceContext;
        private readonly String _callbackTypeName;

        public event Action OnConnectionEstablished;
        public event Action OnConnectionLost;
        public event Action OnConnectionClosed;

        public DefaultProxyManager(WCFServiceReference serviceReference, TCallback callbackObject, IWcfConnectionLogic connectionLogic)
        {
            _serviceReference = serviceReference;
            _connectionLogic = connectionLogic;

            // A null callback leaves the context null, which later selects the non-duplex
            // SetEndpoint overload; the type name then falls back to "None" for logging only.
            _callbackInstanceContext = callbackObject != null ? new WcfClientProxyGenerator.InstanceContext<TCallback>(callbackObject) : null;
            _callbackTypeName = callbackObject?.GetType().Name ?? "None";
        }

        
        public void Shutdown()
        {
            // Before CreateProxy runs there is no factory and so nothing to detach.
            if (_channelFactory == null) return;
            // Only the Opened, Faulted and Closed handlers are removed here.
            _channelFactory.Opened -= channelFactory_Opened;
            _channelFactory.Faulted -= channelFactory_Faulted;
            _channelFactory.Closed -= channelFactory_Closed;
        }

        public TService CreateProxy()
        {
            var endpointAddressString = WCFUtils.GetWCFAddress(_serviceReference.Preset, _serviceReference.Hostname,
                _serviceReference.Port, _serviceReference.ServiceKey);

            System.ServiceModel.Channels.Binding defaultBind;
            System.ServiceModel.Description.IEndpointBehavior endpointBehavior;

            // Both outputs come from the preset; the behavior may be null and is checked before
            // use.
            NetworkConstants.GetDefaultWCFSettings(_serviceReference.Preset, out defaultBind, out endpointBehavior);

            // Only a NetTcpBinding is rebuilt; any other binding is used exactly as returned.
            if (defaultBind is System.ServiceModel.NetTcpBinding)
            {
                var customizer = defaultBind.CreateBindingElements();
                WcfConfigurator.ApplyTrustAllIdentifier(customizer);
                // The altered element collection becomes a CustomBinding that replaces
                // defaultBind, so the endpoint below uses the modified elements.
                defaultBind = new System.ServiceModel.Channels.CustomBinding(customizer);

                NetworkConstants.InitializeBinding(defaultBind);
            }

            var endpointAddress = new EndpointAddress(new Uri(endpointAddressString));
            _proxy = WcfClientProxy.Create<TService>(c =>
            {
                // A stored callback context means a duplex endpoint for TCallback; otherwise a
                // plain request endpoint is set.
                if (_callbackInstanceContext != null)
                {
                    c.SetEndpoint<TCallback>(defaultBind, endpointAddress, _callbackInstanceContext);
                }
                else
                {
                    c.SetEndpoint(defaultBind, endpointAddress);
                }
                // Kept so Shutdown can later unsubscribe from this same factory.
                _channelFactory = c.ChannelFactory;
                WcfConfigurator.ApplyChannelFactorySettings(c, defaultBind, _connectionLogic);

                if (endpointBehavior != null)
                {
                    c.ChannelFactory.Endpoint.Behaviors.Add(endpointBehavior);
                }

                c.ChannelFactory.Opened += channelFactory_Opened;
                c.ChannelFactory.Faulted += channelFactory_Faulted;
                c.ChannelFactory.Closed += channelFactory_Closed;
                c.ChannelFactory.Closing += channelFactory_Closing;

                // Per-call exceptions and lost-connection notices come from the proxy wrapper
                // rather than from the factory's own state events.
                c.OnException += channelFactory_Exception;
                c.BeforeMethodRetryOnNewChannel += Channel_OnBeforeMethodRetryOnNewChannel;
                c.OnConnectionLost += Channel_OnConnectionLost;
            });

            WcfLog.LogInfo("WCFX: Created proxy to {0} on {1} with callback {2}", typeof(TService).Name,
                _serviceReference.Hostname, _callbackTypeName);

            return _proxy;
        }


        private void Channel_OnConnectionLost()
        {
            WcfLog.LogWarning(null, "WCFXProxy {0}: Connection Lost", typeof(TService).Name);

            OnConnectionLost?.Invoke();
        }

        private void Channel_OnBeforeMethodRetryOnNewChannel()
        {
        }

        private void channelFactory_Exception(object invoker, OnExceptionHandlerArguments args)
        {
            WcfLog.LogWarning(args.Exception, "WCFXProxy: Channel exception during call to {0}.{1}",
                args.ServiceType.Name, args.InvokeInfo.MethodName);

            // Other exception types are only logged; communication and timeout failures count as a
            // lost connection, so OnConnectionLost may fire here as well as from Faulted for one
            // failure.
            if (args.Exception is CommunicationException || args.Exception is TimeoutException)
            {
                OnConnectionLost?.Invoke();
            }
        }

        private void channelFactory_Closing(object sender, EventArgs eventArgs)
        {
            WcfLog.LogInfo("WCFXProxy {0}: Channel closing", typeof(TService).Name);
        }

        private void channelFactory_Closed(object sender, EventArgs e)
        {
            WcfLog.LogInfo("WCFXProxy {0}: Channel closed", typeof(TService).Name);
            // Closed is reported separately from faults, letting subscribers tell an orderly close
            // from a lost connection.
            OnConnectionClosed?.Invoke();
        }

        private void channelFactory_Faulted(object sender, EventArgs e)
        {
            WcfLog.LogInfo("WCFXProxy {0}: Channel faulted", typeof(TService).Name);
            OnConnectionLost?.Invoke();
        }

        private void channelFactory_Opened(object sender, EventArgs e)
        {
            WcfLog.LogInfo("WCFXProxy {0}: Channel opened", typeof(TService).Name);
            OnConnectionEstablished?.Invoke();
        }
    }
}
