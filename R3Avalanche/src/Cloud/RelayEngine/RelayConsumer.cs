/*
 * Client side of the relay capability: it holds the current relay node endpoints and sends UDP
 * fragments through one chosen at random. HandleAllocatedServersChanged rebuilds the endpoint list
 * from each provision update, taking the address from AgentIP and the port that RelayNodeEngine
 * publishes under RELAY_PORT_KEY. A DaemonManager task started in the constructor pings every
 * listed relay once a minute, and each provision update pings as well. The ping is a payload-free
 * fragment with the sender id, so it only goes out after SetRequiredServices. The list is replaced
 * whole under sync, and readers work on a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using R3.Avalanche.Types;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Cloud.RelayEngine
{
    public class RelayConsumer : ICloudConsumerEngine
    {
        private Random random = new Random();

        private ICloudConsumer container;
        private RelayClient relayClient;
        private List<IPEndPoint> activeRelayAddress;
        /// <summary>
        /// Guards replacement of activeRelayAddress and use of random, which is not thread-safe on
        /// its own.
        /// </summary>
        private object sync = new object();
        private string senderId;
        private UdpFragment pingFragment;

        public event Action<UdpFragment> OnIncomingData;

        private DaemonManager daemonManager;


        /// <summary>
        /// The ping daemon starts here, before Start. Until SetRequiredServices and a provision
        /// update have both arrived, each tick returns without sending.
        /// </summary>
        public RelayConsumer()
        {
            relayClient = new RelayClient();
            relayClient.OnIncomingData += relayClient_OnIncomingData;

            daemonManager = new DaemonManager("relayConsumer_dm");
            daemonManager.AddTask("doPingRelayNode", doPingRelayNode, TimeSpan.FromMinutes(1));
            daemonManager.Start();
        }

        private void relayClient_OnIncomingData(UdpFragment obj)
        {
            if (OnIncomingData != null)
            {
                OnIncomingData(obj);
            }
        }

        /// <summary>
        /// Stops the relay client, then drops handlers and stops the daemon. A second call skips
        /// the daemon branch because daemonManager is nulled.
        /// </summary>
        public void Dispose()
        {
            Stop();

            OnIncomingData = null;
            if (daemonManager != null)
            {
                daemonManager.Stop();
                daemonManager.Dispose();
                daemonManager = null;
            }
        }

        public void SetRequiredServices(string senderId)
        {
            this.senderId = senderId;
            // Built once per sender id and reused for every ping, with empty byte and string
            // arrays. When RelayServer finds no receivers in a fragment, it only records the
            // sender's endpoint, which lets the relay forward traffic addressed to this id.
            this.pingFragment = new UdpFragment(this.senderId, 0, new byte[0], new string[0]);
        }

        private void pingAllActiveHosts()
        {
            // Both fields are copied to locals so a concurrent SetRequiredServices or
            // HandleAllocatedServersChanged cannot change them mid-loop. A published list is only
            // ever replaced, never changed. A send failure for one relay is ignored so the others
            // are still pinged.
            UdpFragment myPingFragment = pingFragment;
            List<IPEndPoint> myActiveRelayAddress = activeRelayAddress;

            if (myPingFragment == null) return;
            if (myActiveRelayAddress == null) return;

            foreach (IPEndPoint ip in myActiveRelayAddress)
            {
                try
                {
                    relayClient.Send(ip, myPingFragment);
                }
                catch (Exception)
                {
                    //just ignore it
                }
            }
        }

        public RelayClient RelayClient { get { return this.relayClient; } }

        public string CapabilityId { get { return RelayCustomFactory.CAPABILITY_ID; } }

        public void Start(ICloudConsumer container)
        {
            this.container = container;
            relayClient.Start();
        }

        public void Stop()
        {
            relayClient.Stop();
        }

        /// <summary>
        /// The fragment is dropped without notice while no relay endpoint is known.
        /// </summary>
        public void SendUDP(UdpFragment fragment)
        {
            IPEndPoint endPoint = getNextRelayServerIP();
            if (endPoint != null)
            {
                relayClient.Send(endPoint, fragment);
            }
        }

        private IPEndPoint getNextRelayServerIP()
        {
            lock (sync)
            {
                List<IPEndPoint> localActiveRelayAddress = activeRelayAddress;

                if (localActiveRelayAddress != null && localActiveRelayAddress.Count > 0)
                {
                    // The upper bound of Random.Next is exclusive, so with 3 endpoints the index
                    // is 0, 1 or 2, and traffic spreads across all relays.
                    int index = random.Next(0, localActiveRelayAddress.Count);
                    return localActiveRelayAddress[index];
                }
            }
            return null;
        }

        /// <summary>
        /// The new list is built outside the lock, swapped in under it, then pinged at once so
        /// relays learn this sender's endpoint without waiting for the next daemon tick.
        /// </summary>
        public void HandleAllocatedServersChanged(List<CloudNodeProvision> activeProvisions, List<CloudNodeProvision> creationFailedProvisions)
        {
            activeProvisions = activeProvisions.Filter(prov => prov.ExistingNode != null);

            List<IPEndPoint> newActiveRelayAddress = extractRelayAddressFromProvision(activeProvisions);

            lock (sync)
            {
                this.activeRelayAddress = newActiveRelayAddress;
            }

            //attempt a ping with new information
            pingAllActiveHosts();
        }

        private void doPingRelayNode()
        {
            pingAllActiveHosts();
        }

        /// <summary>
        /// Provisions without RELAY_PORT_KEY are skipped. A bad IP or port string throws inside the
        /// try and is logged, so one bad node does not drop the others.
        /// </summary>
        private static List<IPEndPoint> extractRelayAddressFromProvision(List<CloudNodeProvision> cloudeNodeProvision)
        {
            List<IPEndPoint> endPoints = new List<IPEndPoint>();
            foreach (CloudNodeProvision engine in cloudeNodeProvision)
            {
                try
                {
                    CloudNodeInformation node = engine.ExistingNode;
                    if (node.CustomInformation.ContainsKey(RelayNodeEngine.RELAY_PORT_KEY))
                    {
                        String ipString = node.AgentIP;
                        String portString = node.CustomInformation[RelayNodeEngine.RELAY_PORT_KEY];

                        IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(ipString), int.Parse(portString));
                        endPoints.Add(endPoint);
                    }
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                }
            }
            return endPoints;
        }
    }
}
