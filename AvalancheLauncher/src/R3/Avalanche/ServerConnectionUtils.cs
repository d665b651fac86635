/*
 * Creates WCF connections to an Avalanche server's ServerInfo service. The public entry builds a
 * connector straight to the server's HTTPS endpoint. A second path resolves a non-local address
 * through a cloud server manager. It splits the address into base domain and alias, and asks the
 * location service for the alias's service id and endpoint. It then starts a CloudConsumer and
 * waits until that consumer hands back the server object or a failure message. Progress is
 * reported through the status callback, and network failures are reported back to the location
 * service on a thread pool worker.
 */
using R3.Avalanche.Types;
using R3.Avalanche.Utils;
using R3.Avalanche.Server;
using System;
using System.ServiceModel;
using R3.Avalanche.Cloud;
using R3.Avalanche.Engine.AVSHosterComponents;
using R3.Avalanche.Cloud.Addon.CloudObjects;
using System.Net;

namespace R3.Avalanche
{
    public class ServerConnectionUtils
    {
        public static WcfConnector<IServerInfoWCF> GetServerReference(string serverAddress, Action<string> statusMessageChanged, out WCFProxyFactory<ICloudManagementConsumerService> cmProxy, out CloudConsumer consumer)
        {
            // Both out values are set to null on this path.
            cmProxy = null;
            consumer = null;
            return getDefaultServerSystemWcf(serverAddress);
        }

        private static IServerInfoWCF connectViaServerManager(string serverAddress, Action<string> statusMessageChanged, out WCFProxyFactory<ICloudManagementConsumerService> cmProxy, out CloudConsumer consumer)
        {
            cmProxy = null;
            consumer = null;
            // Local addresses never go through the server manager.
            if (NetworkUtils.IsLocalAddress(serverAddress))
                return null;

            try
            {
                var base_url = Utilities.GetBaseDomain(serverAddress);
                var sub_url = Utilities.GetSubDomain(serverAddress);

                // If either domain part cannot be derived, the method falls through and returns
                // null.
                if (base_url != null && sub_url != null)
                    return connectViaServerManager(base_url, sub_url, statusMessageChanged, out cmProxy, out consumer);
            }
            catch (CloudMaintenanceException)
            {
                // Maintenance and licence problems reach the caller instead of being logged and
                // swallowed.
                throw;
            }
            catch (LicenseProblemException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure is logged, and null is returned.
                Devel.CriticalWriteException(exception);
            }
            return null;
        }

        private static IServerInfoWCF connectViaServerManager(string possible_server_manager, string alias, Action<string> statusMessageChanged, out WCFProxyFactory<ICloudManagementConsumerService> cm_proxy, out CloudConsumer consumer)
        {
            // statusMessageChanged is invoked directly, so it must be non-null here.
            statusMessageChanged("Connecting to the cloud");
            var service_location_proxy_factory = WCFClientBuilder.CreateProxy<IServerLocationService>(possible_server_manager, NetworkConstants.SERVER_MANAGER_WCF_PORT, "ServerLocation.svc", WCFHosterPreset.HTTP);
            string server_service_id;
            System.Net.IPEndPoint server_service_endpoint;

            // The location proxy is disposed as soon as the lookup returns; only the id and
            // endpoint are kept.
            using (var proxy = service_location_proxy_factory.NewProxy())
            {
                var service_location_proxy = proxy.Object;
                statusMessageChanged("Requesting server from the cloud");
                server_service_id = service_location_proxy.GetServiceIdForServer(alias, out server_service_endpoint);
            }

            statusMessageChanged("Waiting response from server");
            cm_proxy = WCFClientBuilder.CreateProxy<ICloudManagementConsumerService>(server_service_endpoint, "Consumer.svc");
            IServerInfoWCF server_system = null;
            CloudConsumer local_consumer = null;
            try
            {
                local_consumer = new CloudConsumer(new AVSHosterCustomFactory(), server_service_id, cm_proxy);
                consumer = local_consumer;
                ICloudObjectSource<IServerInfoWCF> object_source = (ICloudObjectSource<IServerInfoWCF>)local_consumer.CustomEngine;
                // Each callback writes a captured local that the wait below polls. They are
                // registered before Start so that a signal raised during startup is not missed.
                Action<IServerInfoWCF> call_when_ready = ServerSystem => server_system = ServerSystem;
                string creation_failed_message = null;
                Action<string> call_when_creation_failed = (ErrorMessage) => creation_failed_message = ErrorMessage;
                object_source.RegisterObjectReadyCallback(call_when_ready, call_when_creation_failed);
                // Status changes are forwarded to the caller only when a status object is present.
                local_consumer.OnServiceStatusChanged += () =>
                {
                    CloudServiceStatus service_status = local_consumer.ServiceStatus;
                    if (service_status != null)
                    {
                        statusMessageChanged(CloudLogicUtils.GetServiceMessage(service_status, AVSHosterMessageConstants.GetCloudMessageEquivalent));
                    }
                };
                local_consumer.Start();
                // Blocks for up to five minutes while neither the server object nor a failure
                // message has arrived. A TimeoutException is supplied for the timeout case.
                Utilities.Wait(TimeSpan.FromMinutes(5),
                    () => server_system == null && string.IsNullOrEmpty(creation_failed_message),
                    new TimeoutException());
                // A reported creation failure takes precedence: it is logged and raised as an
                // ArgumentException.
                if (string.IsNullOrEmpty(creation_failed_message) == false)
                {
                    Devel.CriticalWriteLine(creation_failed_message);
                    throw new ArgumentException(creation_failed_message);
                }
                // The server object is pinged before the path reports success.
                server_system.Ping();
                statusMessageChanged("Retrieving server information from the cloud");
                local_consumer.ResetEventSubscription();
                statusMessageChanged("Connecting to Avalanche server");
            }
            catch (NetworkDownException)
            {
                // The report runs on a thread pool worker with a new proxy from the same factory,
                // so the rethrow is not delayed. The consumer is disposed before the exception
                // propagates.
                ThreadPoolInvoker.Queue(() => reportServerMightBeDown(alias, service_location_proxy_factory));
                if (local_consumer != null)
                    local_consumer.Dispose();
                throw;
            }
            catch (EndpointNotFoundException)
            {
                ThreadPoolInvoker.Queue(() => reportServerMightBeDown(alias, service_location_proxy_factory));
                if (local_consumer != null)
                    local_consumer.Dispose();
                throw;
            }
            catch (Exception)
            {
                // Every other failure also disposes the consumer and rethrows, without reporting
                // the server.
                if (local_consumer != null)
                    local_consumer.Dispose();
                throw;
            }

            return server_system;
        }

        private static void reportServerMightBeDown(string alias, WCFProxyFactory<IServerLocationService> serviceLocationProxyFactory)
        {
            using (var proxy = serviceLocationProxyFactory.NewProxy())
            {
                proxy.Object.ReportServerMightBeDown(alias);
            }
        }

        /// <summary>
        /// Returns true for any IP literal, IPv4 or IPv6, and for a name without dots. Any dotted
        /// non-IP name returns false. A null name makes Contains throw, and the catch turns that
        /// into false.
        /// </summary>
        public static bool IsLocalServer(string serverName)
        {
            try
            {
                IPAddress ip;
                if (IPAddress.TryParse(serverName, out ip))
                    return true;

                // if no dots, must be local
                if (serverName.Contains(".") == false)
                    return true;
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        private static WcfConnector<IServerInfoWCF> getDefaultServerSystemWcf(string serverName)
        {
            // Uses HTTPS on the main server port, with the ServerInfo.svc path.
            return new WcfConnector<IServerInfoWCF>(new WCFServiceReference(WCFHosterPreset.HTTPS, serverName, NetworkConstants.SERVER_MAIN_PORT, "ServerInfo.svc"));
        }
    }
}
