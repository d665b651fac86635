using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;
using R3.Avalanche.Utils;
using ConfigurationManager = System.Configuration.ConfigurationManager;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Provides convenient control over the lifecycle
    /// of a WCF service object to avoid bringing 
    /// client server networking code into clients that
    /// shouldn't care about it.    
    /// 
    /// It also assists with creating a ServiceHost for us
    /// which we then configure automatically to try various
    /// ports until we find one that is open.
    /// </summary>
    public class WCFHoster: IDisposable
    {
        public const int MaxBufferBytes = 2147483647;

        private readonly int _initialPort;
        private int _port;
        private X509Certificate2 _certificate;

        private readonly object _serviceObject;

        private Task createServiceHostTask;
        private readonly object _initWaitLock = new object();
        
        private bool isRunning;
        private bool isDisposed;
        private Dictionary<string, Type> _interfaceBinding;
        private readonly Dictionary<string, ServiceEndpoint> _serviceEndPoints;

        private ServiceHost _serviceHost;

        private Exception _initFailsException;
        private readonly WCFHosterPreset _preset;
        private Binding _binding;
        private IEndpointBehavior _behaviour;
        private bool _enablePortSharing;
        private Task disposeTask;

        /// <summary>
        /// <para>Fires when the service host is ready.</para>
        /// <para>WARNING: Calling WaitUntilReady() after this is raised will cause it to deadlock.</para>
        /// </summary>
        public event Action<WCFHoster> OnReady;
        
        public static void DebugShares()
        {
            Devel.LogInfo("========================= WCF HOSTER - HOSTED OBJECTS ===================== " );
            string[] strings;
            lock (hostList)
            {
                // The list is copied under the lock so logging does not hold it.
                strings = hostList.ToArray();
            }
            foreach (var s in strings)
            {
                Devel.LogInfo(s);
            }
            Devel.LogInfo("=========================================================================== ");
        }
        private static List<string> hostList = new List<string>();

        /// <summary>
        /// Creates the WCFHoster object, based on the behaviour behaving differently based on 
        /// whether it is a client or a server.
        /// </summary>
        /// <param name="port">Port to use to host the service</param>
        /// <param name="serviceObject">The object which is going to be hosted</param>
        /// <param name="interfaceBinding">interfaceBinding</param>
        public WCFHoster(int port, object serviceObject, Dictionary<string, Type> interfaceBinding) :
            this(port, serviceObject, interfaceBinding, WCFHosterPreset.TcpBased)
        {
        }

        /// <summary>
        /// Creates the WCFHoster object, based on the behaviour behaving differently based on 
        /// whether it is a client or a server.
        /// </summary>
        /// <param name="port">Port to use to host the service</param>
        /// <param name="serviceObject">The object which is going to be hosted</param>
        /// <param name="interfaceBinding">interfaceBinding</param>
        /// <param name="preset">WCF preset to use</param>
        public WCFHoster(int port, object serviceObject, Dictionary<string, Type> interfaceBinding, WCFHosterPreset preset) :
            this(port, serviceObject, interfaceBinding, preset, null)
        {
        }

        /// <summary>
        /// Creates the WCFHoster object, based on the behaviour behaving differently based on 
        /// whether it is a client or a server.
        /// </summary>
        /// <param name="port">Port to use to host the service</param>
        /// <param name="serviceObject">The object which is going to be hosted</param>
        /// <param name="interfaceBinding">interfaceBinding</param>
        /// <param name="preset">WCF preset to use</param>
        /// <param name="certificate">certificate</param>
        public WCFHoster(int port, object serviceObject, Dictionary<string, Type> interfaceBinding, WCFHosterPreset preset, X509Certificate2 certificate) :
            this(port, serviceObject, interfaceBinding, preset, certificate, true)
        {
        }

        /// <summary>
        /// Creates the WCFHoster object, based on the behaviour behaving differently based on 
        /// whether it is a client or a server.
        /// </summary>
        /// <param name="port">Port to use to host the service</param>
        /// <param name="serviceObject">The object which is going to be hosted</param>
        /// <param name="interfaceBinding">interfaceBinding</param>
        /// <param name="preset">WCF preset to use</param>
        /// <param name="certificate">certificate</param>
        /// <param name="blockUntilReady">Boolean argument to specify whether or not to block until ready</param>
        public WCFHoster(int port, object serviceObject, Dictionary<string, Type> interfaceBinding, WCFHosterPreset preset, X509Certificate2 certificate, bool blockUntilReady) :
            this(port, serviceObject, interfaceBinding, preset, certificate, blockUntilReady, false)
        {
        }

        /// <summary>
        /// Creates the WCFHoster object, based on the behaviour behaving differently based on 
        /// whether it is a client or a server.
        /// </summary>
        /// <param name="port">Port to use to host the service</param>
        /// <param name="serviceObject">The object which is going to be hosted</param>
        /// <param name="interfaceBinding">interfaceBinding</param>
        /// <param name="preset">WCF preset to use</param>
        /// <param name="certificate">certificate</param>
        /// <param name="blockUntilReady">Boolean argument to specify whether or not to block until ready</param>
        /// <param name="enablePortSharing">Boolean argument to specify whether or not to enable port sharing</param>
        public WCFHoster(int port, object serviceObject, Dictionary<string, Type> interfaceBinding, WCFHosterPreset preset, X509Certificate2 certificate, bool blockUntilReady, bool enablePortSharing)
        {
            // do not create port sharing part when DisablePortSharing option is set
            if (ConfigurationManager.AppSettings["DisablePortSharing"] != null)
            {
                // by default, MainServer will host at arbitrary port
                if (serviceObject is Server.IServerInfoWCF)
                {
                    // Only the presence of the key matters, not its value. The main server keeps
                    // sharing only when ExceptForMainServerPort is also present.
                    if (ConfigurationManager.AppSettings["ExceptForMainServerPort"] != null)
                    {
                        enablePortSharing = true;
                    }
                    else
                    {
                        enablePortSharing = false;
                    }
                }
                else
                {
                    // prepare free port for each MQ since sharing is disabled
                    enablePortSharing = false;
                    // The free port is fixed from here on, so serviceHostThreadMain makes a single
                    // attempt on it and never retries another port if that one is taken by then.
                    port = NetworkUtils.GetFreeLocalPort();
                }
            }

            if (port == 0)
            {
                // serviceObject must not be null: GetType() is called on it here before anything
                // else uses it.
                Devel.DebugWriteLine("WCF: Starting to host object on any available port: " + serviceObject.GetType());
            }
            else
            {
                Devel.DebugWriteLine("WCF: Starting to host object on port " + port + ": " + serviceObject.GetType());
            }

            // Sharing is only attempted for a fixed port. With port 0 it is left on but never set
            // up here.
            if (enablePortSharing && port != 0)
            {
                try
                {
                    Devel.LogInfo("Enabling port sharing service...");
                    WCFUtils.EnsurePortSharingServiceEnabled();
                }
                catch (Exception)
                {
                    Devel.LogWarning(
                        "Port sharing could not be enabled for port {0}. Port sharing is now disabled, and we are using a dynamically assigned port",
                        port);
                    enablePortSharing = false;
                    // Port 0 switches serviceHostThreadMain to its retry loop, which picks a fresh
                    // free port on each attempt.
                    port = 0;
                }
            }

            _initialPort = port;
            _port = port;
            // NetPiped always gets a free local port, even when sharing was chosen above. The port
            // is then above zero, so hosting makes one attempt with no retry.
            if (preset == WCFHosterPreset.NetPiped)
            {
                _initialPort = NetworkUtils.GetFreeLocalPort();
                _port = _initialPort;
            }

            // A null map becomes empty, which means no endpoints are added in
            // createNewServiceHost.
            _interfaceBinding = interfaceBinding ?? new Dictionary<string, Type>();
            _preset = preset;
            _certificate = certificate;
            _serviceObject = serviceObject;
            _enablePortSharing = enablePortSharing;
            _serviceEndPoints = new Dictionary<string, ServiceEndpoint>();
            isRunning = true;

            lock (hostList)
            {
                // This records the constructor-time port. For any-port hosts it shows 0, and for
                // NetPiped it shows the port before the override, not the port finally bound.
                hostList.Add(string.Format(
                    "On{0}port {1}: {2}",
                    enablePortSharing ? " shared " : " ",
                    port, 
                    serviceObject.GetType().Name));
            }

            // On the blocking path, hosting failures are not thrown from the constructor. They are
            // stored in _initFailsException and surface only through WaitUntilReady. OnReady also
            // fires before the constructor returns, so handlers attached afterwards never see it.
            if(blockUntilReady)
            {
                serviceHostThreadMain();
            }
            else
            {
                // This runs hosting in the background. WaitUntilReady or OnReady report the
                // outcome.
                createServiceHostTask = Task.Factory.StartNew(serviceHostThreadMain, TaskCreationOptions.PreferFairness);
            }
        }

        private string hostingDescription
        {
            get
            {
                return string.Format("object {0} on port {1}", _serviceObject != null ? _serviceObject.GetType().Name : "null",_port);
            }
        }

        private ServiceHost createNewServiceHost(object serviceObject)
        {
            Devel.DebugWriteLine("WCFHoster - creating service host for {0}", hostingDescription);

            ServiceHost serviceHost;
            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 0"))
            {
                serviceHost = new ServiceHost(serviceObject);
            }
            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 1"))
            {
                // This must be attached before Open, because IsReady is only ever set from this
                // handler.
                serviceHost.Opened += serviceHost_Opened;

                ServiceThrottlingBehavior throttlingBehaviour;
                throttlingBehaviour = new ServiceThrottlingBehavior();
                // MaxBufferBytes equals int.MaxValue (2^31 - 1), so calls, instances and sessions
                // are effectively unthrottled.
                throttlingBehaviour.MaxConcurrentCalls = MaxBufferBytes;
                throttlingBehaviour.MaxConcurrentInstances = MaxBufferBytes;
                throttlingBehaviour.MaxConcurrentSessions = MaxBufferBytes;

                serviceHost.Description.Behaviors.Add(throttlingBehaviour);
                serviceHost.Description.Behaviors.Add(new ErrorLoggerHandler());
                serviceHost.Description.Behaviors.Add(new WCFErrorHandlingBehavior());

                var serviceAuthorizationBehavior = serviceHost.Description.Behaviors.Find<ServiceAuthorizationBehavior>();
                if(serviceAuthorizationBehavior != null)
                {
                    // With None, WCF does not set the thread principal from the caller's identity.
                    serviceAuthorizationBehavior.PrincipalPermissionMode = PrincipalPermissionMode.None;
                }

                var serviceBehaviors = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                if (serviceBehaviors != null)
                {
                    serviceBehaviors.AutomaticSessionShutdown = false;
                }
            }
            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 2"))
            {
                // This overwrites _binding and _behaviour on every call, so each retry starts from
                // fresh preset defaults before sharing and limits are reapplied.
                NetworkConstants.GetDefaultWCFSettings(_preset, out _binding, out _behaviour);

                if (_enablePortSharing)
                {
                    // The sharing flag only takes effect on a NetTcpBinding. Other bindings ignore
                    // it.
                    var netTcpBinding = _binding as NetTcpBinding;
                    if (netTcpBinding != null)
                    {
                        netTcpBinding.PortSharingEnabled = true;
                    }
                }

                var tcpBinding = _binding as NetTcpBinding;
                var typeName = serviceObject.GetType().Name;
                if (tcpBinding != null)
                {
                    Devel.LogInfo("TCP binding details for {0}:", typeName);
                    Devel.LogInfo("CloseTimeout: {0} EnvelopeVersion: {1} HostNameComparisonMode: {2}", tcpBinding.CloseTimeout, tcpBinding.EnvelopeVersion, tcpBinding.HostNameComparisonMode);
                    Devel.LogInfo("ListenBacklog: {0} MaxBufferPoolSize: {1} MaxBufferSize: {2}", tcpBinding.ListenBacklog, tcpBinding.MaxBufferPoolSize, tcpBinding.MaxBufferSize);
                    Devel.LogInfo("MaxConnections: {0} MaxReceivedMessageSize: {1} OpenTimeout: {2}", tcpBinding.MaxConnections, tcpBinding.MaxReceivedMessageSize, tcpBinding.OpenTimeout);
                    Devel.LogInfo("PortSharingEnabled: {0} ReaderQuotas: {1} ReceiveTimeout: {2}", tcpBinding.PortSharingEnabled, tcpBinding.ReaderQuotas, tcpBinding.ReceiveTimeout);
                    Devel.LogInfo("ReliableSession: {0} Scheme: {1} Security: {2}", tcpBinding.ReliableSession, tcpBinding.Scheme, tcpBinding.Security);
                    Devel.LogInfo("SendTimeout: {0} TransactionFlow: {1} TransactionProtocol: {2} TransferMode: {3}", tcpBinding.SendTimeout, tcpBinding.TransactionFlow, tcpBinding.TransactionProtocol, tcpBinding.TransferMode);

                    Devel.LogInfo("Changing ListenBacklog to 100 and MaxConnections to 100");
                    tcpBinding.ListenBacklog = 100; // setting this lower should result in less sockets created
                    tcpBinding.MaxConnections = 100; // put a bit of an upper limit on it so we can tell if something has gone wrong and gone over 100 TCP connections
                }
                else
                {
                    Devel.LogInfo("Binding for {0} is not a tcp binding", typeName);
                }
            }

            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 3"))
            {
                if (_interfaceBinding != null && _interfaceBinding.Count > 0)
                {
                    RootDataContractResolver rootDataContractResolver = new RootDataContractResolver();
                    foreach (var pair in _interfaceBinding)
                    {
                        var address = WCFUtils.GetWCFAddress(
                            _preset,
                            "localhost",
                            _port,
                            pair.Key);
                        var contract = pair.Value;
                        var endpoint = serviceHost.AddServiceEndpoint(contract, _binding, address);
                        endpoint.Behaviors.Add(new CallerExceptionHandlingBehavior());
                        // Keys repeat across retries, so each attempt replaces the previous host's
                        // endpoints. The map then always belongs to the latest ServiceHost.
                        _serviceEndPoints[pair.Key] = endpoint;

                        var contractDescription = endpoint.Contract;
                        // One resolver instance is shared by every contract on this host.
                        WCFUtils.SetResolverForContract(contractDescription, rootDataContractResolver);

                        // For these two presets, every operation swaps the DataContractSerializer
                        // for binary serialization. Clients of these endpoints must use the same
                        // serializer.
                        if (_preset == WCFHosterPreset.TcpBased || _preset == WCFHosterPreset.NetPiped)
                        {
                            foreach (var op in contractDescription.Operations)
                            {
                                op.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                                op.Behaviors.Add(new BinarySerializerOperationBehaviour());
                            }
                        }

                        if (_behaviour != null)
                        {
                            // The same behaviour instance is attached to every endpoint of this
                            // host.
                            endpoint.Behaviors.Add(_behaviour);
                        }
                    }
                }
            }

            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 4"))
            {
                // No certificate was passed, lets try to find one as this make make things easier to set up
                if (_certificate == null)
                {
                    using (new SpeedProfiler("WCF.serviceHostThreadMain() - Get the certificate"))
                    {
                        // The fallback is stored in _certificate. Later retries and the firewall
                        // certificate binding therefore use it too.
                        _certificate = SSLUtils.BuiltInCertificate;
                    }
                }
            }

            using (new SpeedProfiler("WCFHoster.createNewServiceHost() - part 5"))
            {
                
                if (_certificate != null)
                {
                    serviceHost.Credentials.ServiceCertificate.Certificate = _certificate;
                    serviceHost.Credentials.ClientCertificate.Certificate = _certificate;
                    // With mode None, client certificates are not chain-validated.
                    serviceHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.None;
                }
            }
            return serviceHost;
        }

        /// <summary>
        /// Waits until the socket is ready, or an exception is thrown trying to host the service.
        /// </summary>
        public void WaitUntilReady()
        {
            try
            {
                Devel.LogInfo("Waiting until {0} is ready... ", hostingDescription);
                while (true)
                {
                    lock (_initWaitLock)
                    {
                        // Readiness is tested before the stored failure. A success after an
                        // earlier failed attempt therefore wins.
                        if (IsReady)
                        {
                            break;
                        }
                        if (_initFailsException != null)
                        {
                            Devel.DebuggerBreak();
                            throw _initFailsException;
                        }
                        // The 500 ms timeout re-checks IsReady and _initFailsException even if a
                        // pulse was missed. For example, the host could finish between two
                        // iterations while this thread was not yet waiting.
                        Monitor.Wait(_initWaitLock, 500);
                        continue;
                    }
                }
                Devel.LogInfo("{0} is ready.", hostingDescription);
            }
            catch (Exception ex)
            {
                Devel.LogError(ex, "There was an error waiting for {0} to be ready.", hostingDescription);
                // Dispose only starts background disposal, so the rethrow happens before the host
                // is actually torn down.
                Dispose();
                throw ex;
            }
        }

        /// <summary>
        /// True if this object is connected to the network and able to service requests
        /// </summary>
        public bool IsReady { get; private set; }

        /// <summary>
        /// The port we are listening and serving requests on
        /// </summary>
        public int Port
        {
            get { return _port; }
        }

        /// <summary>
        /// Disposes of this service object, performing an orderly shutdown of networking
        /// </summary>
        public void Dispose()
        {
            // this can be useful when we need to find where our destructor is being called from. 
            string disposeRequestedByStackTrace = Environment.StackTrace;

            // this dispose must not block, or else it can selectively cause a deadlock
            // when a object is referenced by this wcf hoster, and the object is being disposed
           disposeTask = Task.Run(() =>
           {
                // The discard references the trace, so it is captured in the closure and can be
                // inspected from inside the task.
                _ = disposeRequestedByStackTrace;
                Devel.LogInfo("Disposing hosting for {0}...", hostingDescription);

                isRunning = false;

                try
                {
                    if (createServiceHostTask != null)
                    {
                        // This waits for any background hosting attempt first. Otherwise a host
                        // opened after this point would stay open.
                        createServiceHostTask.Wait();
                    }

                    disposeServiceHost();

                    // This reads the same flags used when the rule was added in
                    // serviceHost_Opened, so removal mirrors it.
                    if (shouldHandleFirewall)
                    {
                        RemoveFirewallForPort(_port);
                    }
                }
                catch (Exception e)
                {
                    Devel.LogError(e, "An error was encountered disposing {0}", hostingDescription);
                }
                finally
                {
                    // The flag is set even when shutdown threw, so disposal always counts as
                    // finished.
                    isDisposed = true;
                }
               _interfaceBinding = null;
            });
        }

        /// <summary>
        /// If Dispose() has been called, this will wait until disposal has completed before resuming
        /// execution.
        /// 
        /// If Dispose() has not been called, this will not block.
        /// </summary>
        public void WaitForDisposeComplete()
        {
            if (disposeTask != null)
            {
                Devel.LogInfo("Waiting for disposal to complete for {0}... ", hostingDescription);
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                // This waits at most 60 s and then carries on regardless of whether disposal
                // finished. Clearing the task makes later calls return at once.
                disposeTask.Wait(60000);
                stopwatch.Stop();
                Devel.LogInfo("Disposal for {0} completed in {1} milliseconds.", hostingDescription, stopwatch.ElapsedMilliseconds);
                disposeTask = null;
            }
            else
            {
                Devel.LogInfo("No need to wait for disposal to complete for {0}.", hostingDescription);  
            }
        }

        private void serviceHost_Opened(object sender, EventArgs args)
        {
            lock (_initWaitLock)
            {
                Devel.LogInfo("The service host for {0} was successfully opened.", hostingDescription);

                // This is set under _initWaitLock so a waiter cannot check IsReady between the set
                // and the pulse.
                IsReady = true;

                using(new SpeedProfiler("ServiceHost.serviceHost_Opened()"))
                {}

                if (shouldHandleFirewall)
                {
                    // Firewall and certificate work is queued so Opened, and the Open call behind
                    // it, do not block on it.
                    ThreadPoolInvoker.Queue(() => OpenFirewallForPort(_port, _certificate));
                }

                // Monitor is re-entrant, so taking _initWaitLock again inside pulseWaitLock is
                // allowed here.
                pulseWaitLock();
            }

            // This is raised outside _initWaitLock so handlers never run while holding it.
            fireOnReady();
        }

        private void fireOnReady()
        {
            if (OnReady != null)
            {
                OnReady(this);
            }
        }

        private void pulseWaitLock()
        {
            lock (_initWaitLock)
            {
                Monitor.PulseAll(_initWaitLock);
            }
        }

        private void serviceHostThreadMain()
        {
            try
            {
                // Any value of zero or below means any free port.
                var useAnyPort = _initialPort <= 0;
                if (useAnyPort)
                {
                    Devel.LogInfo("Hosting service for object {0} on first available port...",_serviceObject.GetType().Name);
                }
                else
                {
                    Devel.LogInfo("Hosting service for object {0} on port {1}...", _serviceObject.GetType().Name, _initialPort);
                }
	
			    var test_port = _initialPort; 

			    while (true)
                {
                    Exception exceptionHosting = null;
                    try
                    {
                        using (new SpeedProfiler("WCF.serviceHostThreadMain() - Getting free port"))
                        {
                            if (useAnyPort)
                            {
                                // A new free port is fetched on every attempt. Another process can
                                // take it between this lookup and Open, which is why a failure
                                // loops back here.
                                test_port = NetworkUtils.GetFreeLocalPort();
                            }                            
                        }

                        _port = test_port;
                        Devel.LogInfo("Attempting to start hosting the service on port {0}...", _port);

                        using (new SpeedProfiler("Creating ServiceHost object"))
                        {
                            // The previous attempt's host is closed before a new one is built.
                            // Otherwise the old listener could remain open.
                            if (_serviceHost != null)
                            {
                                disposeServiceHost();
                            }

                            _serviceHost = createNewServiceHost(_serviceObject);
                            Devel.LogInfo("Hosting was successfully started on port {0}...", _port);
                        }

                        Devel.LogInfo("Running hosting on port {0}...", _port);
                        runServiceHost();
                        return;
                    }
                    catch (Exception e)
                    {
                        exceptionHosting = e; //store the exception
                        // Any exception lands here, not only a port conflict, and the half-built
                        // host is discarded either way.
                        disposeServiceHost();
                        Devel.LogInfo("Hosting on port {0} was not possible as the port was not available.", _port);
                    }

                    // With a fixed port there is exactly one attempt. The stored exception is what
                    // WaitUntilReady rethrows.
                    if (!useAnyPort)
                    {
                        _initFailsException = exceptionHosting;
                        return;
                    }

                    Devel.LogInfo("Cleaning up and trying another port...");
                }
            }
            catch (Exception e)
            {
                _initFailsException = e;
                Devel.LogError(e, "An unexpected error occurred while attempting to host the service");
                return;
            }
            finally
            {
                // This pulses on success, on failure and on return, so waiters wake at once
                // instead of waiting out their 500 ms poll.
                pulseWaitLock();
            }
        }

        private void createMetaDataEndpoint(ServiceHost serviceHost, Uri uri)
        {
            // add a meta data endpoint
            var serviceMetadataBehavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();

            // Metadata is served over HTTP on its own free port, on the same host as the service
            // URI.
            var newPort = NetworkUtils.GetFreeLocalPort();
            var uriBuilder = new UriBuilder(Uri.UriSchemeHttp, uri.Host, newPort);

            // Any existing metadata behaviour is replaced, not modified.
            serviceHost.Description.Behaviors.Remove<ServiceMetadataBehavior>();
            serviceMetadataBehavior = new ServiceMetadataBehavior();
            serviceMetadataBehavior.HttpGetEnabled = true;
            serviceMetadataBehavior.HttpGetUrl = uriBuilder.Uri;
            serviceHost.Description.Behaviors.Add(serviceMetadataBehavior);

            Devel.LogInfo("Adding Metadata Endpoint for {0} at {1}", uri, serviceMetadataBehavior.HttpGetUrl);
        }

        private bool shouldHandleFirewall
        {
            get {
                // Named pipes open no TCP port, so there is no firewall rule or certificate
                // binding.
                if (_preset == WCFHosterPreset.NetPiped)
                {
                    return false;
                }

                // port sharing doesn't require a firewall exception either..    
                if (_enablePortSharing)
                {
                    return false;
                }

                return true;
            }
        }

        public static void OpenFirewallForPort(int trial_port, X509Certificate2 certificate)
        {
            using (new SpeedProfiler("WCF.serviceHostThreadMain() - Adding port on firewall"))
            {
                FirewallManager.MainInstance.AddPortRule(trial_port);
            }

            using (new SpeedProfiler("WCF.serviceHostThreadMain() - Deleting certificate"))
            {
            // set up the certificate 
                try
                {
                    Utilities.TryToExecute(
                        () =>
                        {
                            // An existing binding on the port is deleted first so the new
                            // certificate can be bound.
                            SSLUtils.DeleteCertificateBind(trial_port);
                            SSLUtils.BindCertificateToPort(certificate, trial_port);
                        },
                        TimeSpan.FromSeconds(5),
                        TimeSpan.FromSeconds(1));
                }
                catch (TimeoutException te)
                {
                    // A TimeoutException with an inner exception is reported as that error.
                    // Without one, it is reported as a timeout.
                    if (te.InnerException == null)
                    {
                        Devel.CriticalWriteException(
                            string.Format("Opening firewall for port {0} timed out - ignoring this silently",trial_port),
                            te);
                    }
                    else
                    {
                        Devel.CriticalWriteException(
                            string.Format("There was an error opening firewall for port {0} - ignoring this silently",trial_port),
                            te.InnerException);
                    }
                }
            }
        }

        public static void RemoveFirewallForPort(int trial_port)
        {
            try
            {
                // Failures are logged and swallowed, so disposal continues.
                FirewallManager.MainInstance.RemovePortRule(trial_port);
                SSLUtils.DeleteCertificateBind(trial_port);
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(string.Format("There was an error removing firewall rules for port {0} - ignoring this silently", trial_port),e);
            }
        }

        private void disposeServiceHost()
        {
            try
            {
                if (_serviceHost != null)
                {
                    // A faulted host is not closed, because Close on a faulted communication
                    // object throws.
                    if (_serviceHost.State != CommunicationState.Faulted)
                    {
                        Devel.LogInfo("Closing non-faulted service host for {0}", hostingDescription);
                        _serviceHost.Close();
                        Devel.LogInfo("Closed non-faulted service host for {0}", hostingDescription);
                    }
                    else
                    {
                        Devel.LogWarning("Not closing faulted service host for {0}", hostingDescription);
                    }

                    _serviceHost = null;
                }
            }
            catch (Exception e)
            {
                Devel.LogWarning(e,"An exception was encountered disposing the service host for {0}", hostingDescription);
            }
            finally
            {
                // The field is cleared even if Close threw, so the next attempt always builds a
                // new host.
                _serviceHost = null;
            }
        }

        private static void handleDebugUnknownMessage(object sender, UnknownMessageReceivedEventArgs e)
        {
            Devel.LogError("Unknown message received: " + e.Message);
        }

        private static void handleDebugOpening(object sender, EventArgs e)
        {
            Devel.LogInfo("Opening channel");
        }

        private static void handleDebugOpened(object sender, EventArgs e)
        {
            Devel.LogInfo("Opened channel");
        }

        private static void handleDebugFaulted(object sender, EventArgs e)
        {
            Devel.LogInfo("Channel faulted");
        }

        private static void handleDebugClosing(object sender, EventArgs e)
        {
            Devel.LogInfo("Closing channel");
        }

        private static void handleDebugClosed(object sender, EventArgs e)
        {
            Devel.LogInfo("Closed channel");
        }

        /// <summary>
        /// Initiates and runs a new service endpoint hosting object.
        /// </summary>
        private void runServiceHost()
        {
            // This keeps a local reference so the handlers and Open act on this attempt's host.
            var serviceHost = _serviceHost;
            Devel.DebugWriteLine("WCFHoster - running service host for {0}", hostingDescription);

            // Update the service endpoints now.
            using (new SpeedProfiler("WCFHoster.runServiceHost() - Configuring service host"))
            {
                // Addresses are rebuilt from the current _port so that they match the port of this
                // attempt.
                if (_serviceEndPoints.Count > 0)
                {
                    foreach (var pair in _serviceEndPoints)
                    {
                        var address = WCFUtils.GetWCFAddress(
                            _preset,
                            "localhost",
                            _port,
                            pair.Key);
                        
                        Devel.DebugWriteLine("WCFHoster - Registering service endpoint for {0} on {1}", hostingDescription, address);
                        pair.Value.Address = new EndpointAddress(address);   
                    }
                }
            }

            
            Devel.DebugWriteLine("WCFHoster - opening service host for {0}", hostingDescription);
            using (new SpeedProfiler("ServiceHost.Open() - of type " + _serviceObject.GetType().Name))
            {
                // This sets the process-wide default proxy to none, so every later WebRequest in
                // the process that relies on the default proxy goes direct, not just this host's
                // traffic.
                WebRequest.DefaultWebProxy = null;
                try
                {
                    // If any of these methods hangs, then the UI and other background 
                    // operations are destabilised

                    // These event handlers can allow us to look into where the possibility of failures lie.
                    serviceHost.Opening += handleDebugOpening;
                    // Handlers run in subscription order, so serviceHost_Opened, added in
                    // createNewServiceHost, runs before this logger.
                    serviceHost.Opened += handleDebugOpened;
                    serviceHost.Faulted += handleDebugFaulted;
                    serviceHost.Closing += handleDebugClosing;
                    serviceHost.Closed += handleDebugClosed;
                    serviceHost.UnknownMessageReceived += handleDebugUnknownMessage;

                    if (serviceHost.Description.Behaviors != null)
                    {
                        foreach (var behaviour in serviceHost.Description.Behaviors)
                        {
                            Devel.LogInfo("Service host for {0} has behaviour {1}", hostingDescription, behaviour.ToString());
                            if (behaviour is ServiceBehaviorAttribute)
                            {
                                // if this is set to true, we get random dropping out of the service host after periods of idle time
                                var sb = (ServiceBehaviorAttribute)behaviour;
                                Devel.LogInfo("Service host for {0}'s service behaviour has Automatic Session Shutdown set to {1}", hostingDescription, sb.AutomaticSessionShutdown);
                            }
                        }
                    }

                    // this line blocks and waits for the open.
                    // we must make sure this never calls blocking methods on the UI thread while getting info on the network
                    // or else the UI will become very unstable
                    serviceHost.Open();
                    Devel.LogInfo("WCFHoster - SUCCESS OPENING service host for {0}", hostingDescription);		

                }
                catch (Exception)
                {
                    Devel.LogInfo("WCFHoster - FAILED TO OPEN service host for {0} - details to follow...", hostingDescription);	
                    // This rethrows to serviceHostThreadMain, which either retries on a new port
                    // or records the failure.
                    throw;
                }
            }
        }
    }
} 
