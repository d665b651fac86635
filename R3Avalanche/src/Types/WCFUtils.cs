using System;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using Microsoft.Win32;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Static helpers for WCF endpoints, client channels and the NetTcpPortSharing service.
    /// </summary>
    public static class WCFUtils
    {
        /// <summary>
        /// Sets the given resolver for each operation.
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="root_resolver"></param>
        public static void SetResolverForContract(ContractDescription contract, RootDataContractResolver root_resolver)
        {
            foreach (var od in contract.Operations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior = od.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;

                // Could be null if you're host another WCF and it doesn't use DataContractSerializer. (e.g., Silverlight call back from policy request)
                if (dataContractBehavior != null)
                {
                    // Every operation of the contract shares this one resolver instance.
                    dataContractBehavior.DataContractResolver = root_resolver;

                    //Increase the number of objects to be stored in an object graph by modifying the max items in graph. Use int.MaxValue to avoid limiting the max items.
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }

        /// <summary>
        /// For the NetPiped preset the port becomes a path segment instead of following the host
        /// after a colon. For example, host "box", port 8000 and endpoint "Sim" give
        /// "&lt;scheme&gt;://box/8000/Sim" for NetPiped and "&lt;scheme&gt;://box:8000/Sim"
        /// otherwise.
        /// </summary>
        public static string GetWCFAddress(WCFHosterPreset preset, string hostname, int port, string endPointName)
        {
            if (preset == WCFHosterPreset.NetPiped)
            {
                return string.Format("{0}://{1}/{2}/{3}", NetworkConstants.GetProtocolName(preset), hostname, port, endPointName);
            }
            
            return string.Format("{0}://{1}:{2}/{3}", NetworkConstants.GetProtocolName(preset), hostname, port, endPointName);
        }

        /// <summary>
        /// One service instance handles every call, with multiple concurrency and no
        /// synchronisation context. The hosted T must therefore tolerate concurrent calls on any
        /// thread.
        /// </summary>
        public static WrapperProxy<T> CreateWCFWrapperHostingFor<T>() where T : class
        {
            ServiceBehaviorAttribute behaviorAttribute = new ServiceBehaviorAttribute()
            {
                InstanceContextMode = InstanceContextMode.Single, 
                UseSynchronizationContext = false,
                ConcurrencyMode = ConcurrencyMode.Multiple
            };

            return DynamicProxyFactory.CreateWrapperProxy<T>(new Attribute[] { behaviorAttribute }, null);
        }

        /// <summary>
        /// Get the IP address of a remote WCF proxy
        /// </summary>
        /// <param name="clientChannel">Proxy to get the remote address from.</param>
        /// <returns>The IP endpoint of the remote proxy.</returns>
        public static IPEndPoint GetRemoteAddress(IClientChannel clientChannel)
        {
            // A null channel yields null rather than an exception.
            if (clientChannel == null)
            {
                return null;
            }

            return GetRemoteAddress(clientChannel.RemoteAddress);
        }

        public static IPEndPoint GetRemoteAddress(EndpointAddress endpointAddress)
        {
            Uri endpointUri = endpointAddress.Uri;

            // A pipe address has no IP endpoint. The scheme is lower-cased before it is compared
            // with the protocol name.
            if (endpointUri.Scheme.ToLower() == NetworkConstants.GetProtocolName(WCFHosterPreset.NetPiped))
            {
                return null;
            }

            IPAddress ip;
            string address = endpointUri.Host;
            // A literal IP is used as it is. Anything else goes through DNS and the first address
            // returned wins. Dns.GetHostAddresses throws if the lookup fails.
            if (IPAddress.TryParse(address, out ip))
            {
                return new IPEndPoint(ip, endpointUri.Port);
            }
            else
            {
                IPAddress[] addresses = Dns.GetHostAddresses(address);
                if (addresses.Length > 0)
                {
                    return new IPEndPoint(addresses[0], endpointUri.Port);
                }
            }

            // Reached only when DNS returned no addresses.
            return null;
        }

        //
        // Closes a channel, aborting it if necessary.
        //
        public static void CloseChannel(IClientChannel channel, bool isExpectedClosure)
        {
            // A null channel is a no-op.
            if (channel == null)
            {
                return;
            }

            // Already closed, no need to try to close it.
            if ((channel.State == CommunicationState.Closed) || (channel.State == CommunicationState.Closing))
            {
                return;
            }

            // An expected closure closes live channels gracefully, but aborts faulted ones, since
            // Close on a faulted channel throws. An unexpected closure aborts in every live state.
            if (isExpectedClosure)
            {
                switch (channel.State)
                {
                    case CommunicationState.Closing:
                    case CommunicationState.Closed:
                        break;
                    case CommunicationState.Created:
                    case CommunicationState.Opening:
                    case CommunicationState.Opened:
                        closeChannel(channel);
                        break;
                    case CommunicationState.Faulted:
                        abortChannel(channel);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                switch (channel.State)
                {
                    case CommunicationState.Closing:
                    case CommunicationState.Closed:
                        break;
                    case CommunicationState.Created:
                    case CommunicationState.Opening:
                    case CommunicationState.Opened:
                    case CommunicationState.Faulted:
                        abortChannel(channel);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Failures are logged as warnings and swallowed, so the caller always continues.
        /// </summary>
        private static void abortChannel(IClientChannel channel)
        {
            try
            {
                channel.Abort();
            }
            catch (Exception e)
            {
                string login = "TODO";
                Devel.LogWarning(e, "Couldn't abort the listener channel for login '{0}'. This might not be a problem.", login);
            }
        }

        /// <summary>
        /// A failed Close falls back to Abort. Neither failure is rethrown.
        /// </summary>
        private static void closeChannel(IClientChannel channel)
        {
            try
            {
                channel.Close();
            }
            catch (Exception e)
            {
                Devel.LogWarning(e, "Couldn't close the listener channel. Aborting instead...");

                try
                {
                    channel.Abort();
                }
                catch (Exception abortE)
                {
                    Devel.LogWarning(abortE, "Aborting the listener channel after a failed close attempt also failed");
                }
            }
        }

        /// <summary>
        /// Enables and starts NetTcpPortSharing, then waits up to one minute for it to run. Any
        /// failure surfaces as a bare NotSupportedException, including a missing service, a failed
        /// start or a timeout.
        /// </summary>
        public static void EnsurePortSharingServiceEnabled()
        {
            try
            {
                // Retrieving the start mode from the registry instead of using ServiceController.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Services\{0}", "NetTcpPortSharing"), false);
                // No registry key means the service is not installed.
                if (key == null)
                {
                    throw new NotSupportedException();
                }

                // Start mode 4 means the service is disabled
                if ((int)key.GetValue("Start") == 4)
                {
                    // A disabled service cannot be started, so its start type must change before
                    // Start is called.
                    changeStartupType("NetTcpPortSharing", "auto");
                }

                ServiceController sc = StructureUtils.FindFirst(ServiceController.GetServices(),
                                                                service => service.ServiceName == "NetTcpPortSharing");
                if (sc == null)
                {
                    throw new NotSupportedException();
                }

                // Short-circuit
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    return;
                }

                // Only a Stopped service is started. A service in a pending state is just waited
                // on. A paused one is never resumed, so the wait times out and ends in
                // NotSupportedException.
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }

                // Block until running
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(1));
            }
            catch (Exception)
            {
                throw new NotSupportedException("Port sharing service can't be enabled.");
            }
        }

        /// <summary>
        /// No public .Net API is available to change the startup type of services.
        /// This func is a hack to replicate that. DLLImport could have been used,
        /// but that would be over-complex for such a small job.
        /// http://social.msdn.microsoft.com/Forums/vstudio/en-US/378dd492-b11f-4790-8426-57ce67da753b/how-do-i-set-the-service-startup-type-to-automatic-delayedstart-via-panther?forum=vsto
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="startupType"></param>
        private static void changeStartupType(string serviceName, string startupType)
        {
            // sc.exe requires the space after "start=". Invariant culture keeps the argument text
            // independent of the machine locale.
            string args = string.Format(CultureInfo.InvariantCulture, "config {0} start= {1}", serviceName, startupType);
            Utilities.ExecuteShellCommand("sc.exe", args);
        }
    }
}
