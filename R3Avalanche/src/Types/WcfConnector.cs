/*
 * Keeps a client connection to a WCF service alive and registers a callback client on it. The
 * constructor starts building the proxy in the background. The Proxy getter and
 * NotifyClientIdChanged wait for that build to finish through a manual-reset event. Connection
 * events from the proxy manager lead to connectToService, which calls Connect with the client id.
 * Failed attempts retry through a one-shot 200 ms timer, while a service reported as gone stops
 * retries and raises OnServiceDisappeared. Every change of CurrentState records a statistic,
 * re-evaluates the optional ping timer and raises OnCurrentStateChanged.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Timers;
using System.Reflection;
using WcfClientProxyGenerator;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public class WcfConnector<TService, TCallback> : IWcfConnectionLogic
		where TService : class
		where TCallback : class
	{
	    private readonly IProxyManagerFactory _proxyManagerFactory;
		private IProxyManager<TService> _proxyManager;
		/// <summary>
		/// One-shot timer. Each trigger causes a single connection attempt 200 ms later.
		/// </summary>
		private readonly Timer _reconnectTimer;
		private readonly TCallback _callbackObject;
		private readonly IReconnectibleClient _callbackObjectReconnectible;
		private readonly WCFServiceReference _serviceReference;
		/// <summary>
		/// Records a connection that was established while the proxy was still being built. The
		/// creation task then connects once the build finishes.
		/// </summary>
		private bool _connectionEstablishedBeforeProxyReady;
		private string _clientId;
		private TService _proxy;
		private IReconnectibleService _proxyReconnectible;
		private IPingableService _proxyPingable;
		private readonly string _ipAddress;
		private bool _isShutdownRequested;
		private WcfConnectorState _currentState;
		private readonly string _serviceName;
		/// <summary>
		/// Maps a method name to the retry count from its RetryCount attribute.
		/// RetryDisabledMethodNames exposes this map.
		/// </summary>
		private readonly Dictionary<string, int> _retryCountOverridesPerMethod;
		private TimeSpan _pingInterval;
		private Timer _pingTimer;
		private readonly string _serviceTypeName;
		private Dictionary<string, int> _retryDisabledMethodNames;
		private Exception _proxyCreationException;

		public event Action OnCurrentStateChanged;
		public event Action OnServiceDisappeared;

		public event Action DebugEventBeforeConnect;
		public event Action<bool> DebugEventAfterConnect;
        
		public WcfConnector(WCFServiceReference serviceReference, TCallback callbackObject, double pingIntervalInSeconds = 0)
            : this(defaultProxyManagerFactory, serviceReference, callbackObject, pingIntervalInSeconds)
        {
        }

        /// <summary>
        /// Uses a Moq mock object of TCallback as the callback.
        /// </summary>
        public WcfConnector(WCFServiceReference serviceReference)
            : this(defaultProxyManagerFactory, serviceReference, new Moq.Mock<TCallback>().Object, 0)
        {
        }

        /// <summary>
        /// Set exactly once, after the proxy build has either succeeded or failed. Waiters are
        /// never left blocked by a failed build.
        /// </summary>
        private readonly System.Threading.ManualResetEvent _proxyReadyEvent = new System.Threading.ManualResetEvent(false);
        private static DefaultProxyManagerFactory defaultProxyManagerFactory = new DefaultProxyManagerFactory();

        public WcfConnector(IProxyManagerFactory proxyManagerFactory, WCFServiceReference serviceReference, TCallback callbackObject, double pingIntervalInSeconds = 0)
		{
			// Pinging calls PingService through IPingableService, so a positive interval is only
			// accepted when TService implements it.
			if (pingIntervalInSeconds > 0 && typeof(IPingableService).IsAssignableFrom(typeof(TService)) == false)
			{
				throw new Exception(string.Format("You can't request a pinging interval for a service type ({0}) that doesn't implement IPingableService", typeof(TService).Name));
			}

			_serviceTypeName = typeof(TService).Name;
			var callbackTypeName = typeof(TCallback).Name;
			_serviceName = string.Format("[WcfConnector {0}->{1}]", _serviceTypeName, callbackTypeName);

			_ipAddress = NetworkUtils.GetIpAddressForHost(serviceReference.Hostname);

            _proxyManagerFactory = proxyManagerFactory;
		    _serviceReference = serviceReference;
			_callbackObject = callbackObject;
			_callbackObjectReconnectible = callbackObject as IReconnectibleClient;
			_clientId = _callbackObjectReconnectible == null ? null : _callbackObjectReconnectible.UniqueClientId;
			_pingInterval = TimeSpan.FromSeconds(pingIntervalInSeconds);
			// AutoReset off makes each Start give exactly one Elapsed event.
			_reconnectTimer = new Timer {AutoReset = false, Interval = 200 };
			_reconnectTimer.Elapsed += handleReconnectTimerElapsed;

			_retryCountOverridesPerMethod = new Dictionary<string, int>();
			scanServiceTypeForRetryDisabledMethodNames(typeof(TService));

			// The constructor returns before the proxy exists. If creation throws, the fields stay
			// null, the state becomes GivenUp and Proxy throws the error.
			System.Threading.Tasks.Task.Run(() => {
			    // The setter records statistics and runs the ping logic, so this state change,
			    // like every other, happens on the pool thread running the task.
			    CurrentState = WcfConnectorState.CreatingProxy;
			    try
			    {
			        _proxyManager = _proxyManagerFactory.CreateProxyManager<TService, TCallback>(serviceReference, callbackObject, this);
			        _proxyManager.OnConnectionEstablished += handleProxyConnectionEstablished;
			        _proxyManager.OnConnectionLost += handleProxyConnectionLost;
			        _proxyManager.OnConnectionClosed += handleProxyConnectionClosed;

			        _proxy = _proxyManager.CreateProxy();

			        _proxyReconnectible = _proxy as IReconnectibleService;
			        _proxyPingable = _proxy as IPingableService;
			    }
			    catch (Exception ex)
			    {
			        _proxyCreationException = ex;
			        Devel.DebuggerBreak();
			    }
			    // The event is set before the state changes and before any deferred connect,
			    // because connectToService and the Proxy getter rely on the proxy fields being
			    // final.
			    _proxyReadyEvent.Set();
			    CurrentState = _proxyCreationException == null ? WcfConnectorState.Connected : WcfConnectorState.GivenUp;
			    if (_connectionEstablishedBeforeProxyReady)
			    {
			        connectToService();
			    }
			});
		}

		/// <summary>
		/// Collects public instance methods of the type and of each interface it implements. A
		/// method is added from an interface only when an identical MethodInfo is not already in
		/// the list.
		/// </summary>
		private void scanServiceTypeForRetryDisabledMethodNames(Type type)
		{
			var allMethods = new List<MethodInfo>(type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy));

			// Also check if any interfaces define this method as not-requiring-retry and there 
			// fore well (The subscriber might implement the interface or a base class the interface)
			var interfaces = type.GetInterfaces();
			foreach (var iface in interfaces)
			{
				var interfaceMethods = iface.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
				foreach (var m in interfaceMethods)
				{
					if (allMethods.Contains(m) == false)
					{
						allMethods.Add(m);
					}
				}
			}

			foreach (var method in allMethods)
			{
				var retryCount = (RetryCountAttribute)Attribute.GetCustomAttribute(method, typeof(RetryCountAttribute));
				if (retryCount != null)
				{
					// Dictionary.Add throws ArgumentException on a name that is already present.
					// Two attributed methods with the same name, such as overloads, make the
					// constructor throw.
					_retryCountOverridesPerMethod.Add(method.Name, retryCount.RetryCount);
				}
			}
		}

		public string ServiceIpAddress
		{
			get { return _ipAddress; }
		}

		private void logInfo(string message)
		{
			WcfLog.LogInfo(string.Format("WCFX {0}: {1}", _serviceTypeName, message));
		}
		private void handleProxyConnectionEstablished()
		{
			logInfo("Connection established");
			// WaitOne(0) checks the event without blocking. A connection that arrives before the
			// proxy is ready is deferred to the creation task.
			if (_proxyReadyEvent.WaitOne(0) == false)
			{
				_connectionEstablishedBeforeProxyReady = true;
				return;
			}
			connectToService();
		}

		private void handleProxyConnectionClosed()
		{
			logInfo("Connection closed");
			CurrentState = WcfConnectorState.ShutDown;
		}
		private void handleProxyConnectionLost()
		{
			logInfo("Connection lost");
			// During Shutdown the loss is expected, so no reconnection is started.
			if (_isShutdownRequested)
			{
				logInfo("Connection loss was expected due to shutdown");
				CurrentState = WcfConnectorState.ShutDown;
				return;
			}

			logInfo("Reconnecting after connection loss...");
			
			CurrentState = WcfConnectorState.ConnectionLost;
			triggerReconnection();
		}

		public TService Proxy
		{
			get
			{
				// Blocks until the background build finishes. If the build failed, every call
				// rethrows the same stored exception.
				_proxyReadyEvent.WaitOne();
				if (_proxyCreationException != null)
					throw _proxyCreationException;
				return _proxy;
			}
		}

		/// <summary>
		/// With the name "[WcfConnector IActiveSessionService-&gt;ICallback]", for example, an
		/// EndpointNotFoundException returns false. The same exception for other services returns
		/// true. The name contains both type names, so a match on the callback type name also
		/// counts.
		/// </summary>
		public bool ShouldRetryOnException<TException>(TException exception)
		{
			if (_isShutdownRequested)
			{
				return false;
			}

			var isEndPointNotFound = exception is EndpointNotFoundException;

			// If endpoint not found and IActiveSession service use the default one as it is likely already active.
			if (isEndPointNotFound && isActiveSessionRelatedService())
			{
				return false;
			}
			return true;
		}

		public Dictionary<string, int> RetryDisabledMethodNames
		{
			get { return _retryCountOverridesPerMethod; }
		}

		private bool isActiveSessionRelatedService()
		{
			return _serviceName.Contains("ActiveSession") || _serviceName.Contains("SimArena") || _serviceName.Contains("AppServerManager") || _serviceName.Contains("SharedObjectMasterRepository");
		}
		/// <summary>
		/// Does nothing while a connect is in progress or the timer is already running, so repeated
		/// losses lead to a single attempt.
		/// </summary>
		private void triggerReconnection()
		{
			if (_isShutdownRequested)
			{
				return;
			}

			// If we are already connecting, don't fire off a timer to connect
			if (CurrentState == WcfConnectorState.Connecting)
				return;

			if (_reconnectTimer.Enabled == false)
			{
				_reconnectTimer.Start();
				logInfo("Reconnection triggered");
			}
		}
		private void handleReconnectTimerElapsed(object sender, ElapsedEventArgs e)
		{
			connectToService();
		}

		private void connectToService()
		{
			logInfo("Attempting to connect to the service");
			if (_isShutdownRequested)
			{
				return;
			}

			// If we are already connecting, don't trigger a new connection
			if (CurrentState == WcfConnectorState.Connecting)
				return;

			// Without a callback, or with a proxy that is not IReconnectibleService, there is
			// nothing to register. The state becomes plain Connected and ping never starts.
			if (_callbackObject == null || _proxyReconnectible == null)
			{
				// No callback object - mark us as connected and move on
				CurrentState = WcfConnectorState.Connected;
				return;
			}
			
			CurrentState = WcfConnectorState.Connecting;

			// With no client id the Connect call is skipped, but the state still ends as
			// ConnectedWithCallback and the callback object is notified.
			if (_clientId != null)
			{
				if (DebugEventBeforeConnect != null)
				{
					DebugEventBeforeConnect();
				}
				logInfo("Connecting callback for client " + _clientId);
				bool mustTriggerReconnection = false;
				bool signalShutdownBecauseServiceDisappeared = false;
				try
				{
					_proxyReconnectible.Connect(_clientId);
					if (DebugEventAfterConnect != null)
					{
						DebugEventAfterConnect(true);
					}
				}
				catch (ServiceCallFailedException ex)
				{
					// An unknown client id and a disposed service both mean the service is gone,
					// so the connector stops and does not retry. Every other failure is treated as
					// temporary.
					if (ex.Reason == ServiceCallFailureReason.InvalidClientIdOnLookup)
					{
						signalShutdownBecauseServiceDisappeared = true;
					}
					else
					{
						logInfo("Connect attempt failed to reach service");
						mustTriggerReconnection = true;
					}
				}
				catch (ObjectDisposedException)
				{
					logInfo("Connect attempt failed as service has been disposed");
					signalShutdownBecauseServiceDisappeared = true;
				}
				catch (Exception ex)
				{
					logInfo("Connect attempt failed with " + ex.GetType().Name);
					mustTriggerReconnection = true;
				}

				if (signalShutdownBecauseServiceDisappeared)
				{
					CurrentState = WcfConnectorState.ShutDownServiceDisappeared;
					if (OnServiceDisappeared != null)
					{
						OnServiceDisappeared();
					}
					return;
				}
				if (mustTriggerReconnection)
				{
					if (DebugEventAfterConnect != null)
					{
						DebugEventAfterConnect(false);
					}
					// Setting Disconnected first is required, because triggerReconnection does
					// nothing while the state is still Connecting.
					CurrentState = WcfConnectorState.Disconnected;
					triggerReconnection();
					return;
				}
			}
			else
			{
                logInfo("No need to connect callback as the client id is unknown");
            }
		    logInfo("Now that we are connected, notifying the client side object that we are connected");
		    if (_callbackObjectReconnectible != null)
		    {
		        // Notifies on the thread pool, so work done by the callback cannot hold up this
		        // method's final state change.
		        System.Threading.Tasks.Task.Run(() =>
		        {
		            _callbackObjectReconnectible.NotifyConnectedToService(typeof (TService));
		        });
		    }
		    CurrentState = WcfConnectorState.ConnectedWithCallback;
		}

		public WcfConnectorState CurrentState
		{
			get
			{
				return _currentState;
			}
			// Each assignment records a statistic under the service key, clears it on ShutDown,
			// starts or stops pinging for the new state and raises OnCurrentStateChanged, even
			// when the value has not changed.
			set
			{
				_currentState = value;
				StatisticsCollector.AddStatistic(_serviceReference.ServiceKey, _currentState.ToString());
				if (_currentState == WcfConnectorState.ShutDown)
				{
					StatisticsCollector.ResetStatistic(_serviceReference.ServiceKey);
				}
				updatePingSystem();
				if (OnCurrentStateChanged != null)
					OnCurrentStateChanged();
			}
		}

		public void Shutdown()
		{
			logInfo("Shutdown requested");
			logInfo("Shutting down WcfConnector");
			// Set first, so connection-lost events and retry decisions raised during teardown end
			// in ShutDown rather than starting a reconnect.
			_isShutdownRequested = true;

			disposePingTimer();
			_reconnectTimer.Stop();
			CurrentState = WcfConnectorState.ShuttingDown;
			try
			{
				logInfo("Disconnecting from service");
				disconnectFromService();
			}
			catch (Exception ex)
			{
				WcfLog.LogError(ex, "WCFX: Could not disconnect {0} from service {1}", _clientId, typeof(TService).Name);
			}
			// Null when the proxy build has not finished or threw before the manager was assigned.
			if (_proxyManager != null) _proxyManager.Shutdown();

			var proxyDisposable = _proxy as IDisposable;
			if (proxyDisposable != null) proxyDisposable.Dispose();

            CurrentState = WcfConnectorState.ShutDown;

            StatisticsCollector.ResetStatistic(_serviceReference.ServiceKey);
        }

		/// <summary>
		/// Waits for the proxy, disconnects with the old id, reads the new id and connects again.
		/// The Disconnected state set during the disconnect keeps connectToService from skipping
		/// the new attempt.
		/// </summary>
		public void NotifyClientIdChanged()
		{
			logInfo("Client id changed");
			_proxyReadyEvent.WaitOne();
			disconnectFromService();

			_clientId = _callbackObjectReconnectible == null ? null : _callbackObjectReconnectible.UniqueClientId;
			updatePingSystem();
			connectToService();
		}

		private void disconnectFromService()
		{
			logInfo("Disconnect");
			// The Disconnect call to the service needs both a client id and a reconnectible proxy.
			// The state moves through Disconnecting to Disconnected either way.
			CurrentState = WcfConnectorState.Disconnecting;
			if (_clientId != null && _proxyReconnectible != null)
			{
				_proxyReconnectible.Disconnect(_clientId);
			}
			CurrentState = WcfConnectorState.Disconnected;
		}

		private void updatePingSystem()
		{
			// Pinging needs a nonzero interval, a client id, the ConnectedWithCallback state and
			// no shutdown. In any other case the timer is disposed, so a later
			// ConnectedWithCallback creates a fresh timer.
			if (_pingInterval == TimeSpan.Zero || _clientId == null || _currentState != WcfConnectorState.ConnectedWithCallback || _isShutdownRequested)
			{
				disposePingTimer();
				return;
			}

			if (_pingTimer == null)
			{
				_pingTimer = new Timer
				{
					AutoReset = false,
					Interval = _pingInterval.TotalMilliseconds
				};
				_pingTimer.Elapsed += handlePingTimerElapsed;
			}
			// Intervals are compared as whole milliseconds. A 2.5 s interval, for example, gives
			// 2500 ms on both sides, so the timer is left alone.
			if ((int)_pingTimer.Interval != (int)_pingInterval.TotalMilliseconds)
			{
				_pingTimer.Interval = (int)_pingInterval.TotalMilliseconds;
			}
			if (_pingTimer.Enabled == false)
			{
				_pingTimer.Start();
			}
		}
		private void disposePingTimer()
		{
			if (_pingTimer != null)
			{
				_pingTimer.Elapsed -= handlePingTimerElapsed;
				_pingTimer.Stop();
				_pingTimer.Dispose();
				_pingTimer = null;
			}
		}
		private void handlePingTimerElapsed(object sender, ElapsedEventArgs e)
		{
			if (_currentState != WcfConnectorState.ConnectedWithCallback)
				return;
			try
			{
				// The timer is one-shot, so it is restarted only after a successful ping. A failed
				// ping goes through the connection-lost path, which sets ConnectionLost, disposes
				// the timer and schedules a reconnect.
				_proxyPingable.PingService();
				_pingTimer.Start();
			}
			catch (Exception)
			{
				logInfo("Ping to service failed. Reconnection will be attempted.");
				handleProxyConnectionLost();
			}
		}
	}

	public class WcfConnector<TService> : WcfConnector<TService, INoCallback>
		where TService : class
	{
		/// <summary>
		/// A null callback makes connectToService take its no-callback branch, so this connector
		/// never registers a client and never pings.
		/// </summary>
		public WcfConnector(WCFServiceReference serviceReference) : base(serviceReference, null, 0)
		{
		}
	}

	/// <summary>
	/// Placed on service methods. The constructor reads it into a per-method-name retry count,
	/// which RetryDisabledMethodNames exposes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RetryCountAttribute : Attribute
	{
		public int RetryCount { get; set; }

		public RetryCountAttribute(int retryCount)
		{
			RetryCount = retryCount;
		}
	}
}
