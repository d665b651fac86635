/*
 * Sends byte packets through UDP relay services and forwards packets received from them to the
 * OnIncomingData callback. Start creates a main relay, built on a bare RelayClient, and Send
 * reaches it at the address given to SetMainRelayAddress. Named relay services are reached through
 * cloud consumers that are created on first use and cached by relay id until Stop or
 * ClearAllRelayCache. Each relay owns a listener thread that decodes packets with the security key
 * taken from the client system. SetRequiredServices must run before Start, because senderId and
 * securityKey are read from the fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using R3.Avalanche.Cloud;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Client;
using R3.Avalanche.SimTypes;

namespace R3.Avalanche.Types.FuzzyTransferSystem
{
    public class RelayCloudConsumerClient
    {
        /// <summary>
        /// Holds one relay connection and its listener thread; the cloud variant also keeps the
        /// CloudConsumer whose relay engine supplies the RelayClient.
        /// </summary>
        private class RelayCloudData
        {
            /// <summary>
            /// The listener gets this field by ref, so Dispose setting it to false is visible to
            /// the running listener loop.
            /// </summary>
            private bool isRunning = false;
            private RelayCloudConsumerClient parent = null;

            private Thread listenerThread;
            public string RelayId { get; private set; }
            public CloudConsumer Consumer { get; private set; }
            public RelayClient RelayClient { get; private set; }

            /// <summary>
            /// Gives the relay engine the parent's senderId before the consumer starts, so the
            /// consumer is built with the current sender identity.
            /// </summary>
            public RelayCloudData(RelayCloudConsumerClient parent, string relayServiceId, WCFProxyFactory<ICloudManagementConsumerService> consumerService)
            {
                CloudConsumer consumer = new CloudConsumer(CloudEngineHub.RelayCustomFactory, relayServiceId, consumerService);
                RelayConsumer engine = (RelayConsumer)consumer.CustomEngine;
                engine.SetRequiredServices(parent.senderId);
                consumer.Start();
                var relay_client = engine.RelayClient;

                this.RelayId = relayServiceId;
                this.Consumer = consumer;
                doInit(parent, relay_client);
            }

            /// <summary>
            /// Main relay variant: it has no consumer and no RelayId, so its Dispose only stops the
            /// client.
            /// </summary>
            public RelayCloudData(RelayCloudConsumerClient parent)
            {
                var relay_client = new RelayClient();
                relay_client.Start();

                doInit(parent, relay_client);
            }

            private void doInit(RelayCloudConsumerClient parent, RelayClient relay_client)
            {
                this.isRunning = true;

                this.RelayClient = relay_client;
                this.parent = parent;

                // securityKey is read through the parent, so it follows the parent's current
                // client system.
                ThreadStart listenerThreadStart = new ThreadStart(() =>
                {
                    FuzzyTransferUtils.BlockAndListenToUdpClient(relay_client, ref isRunning, this.handleIncomingData, parent.securityKey);
                });

                listenerThread = new Thread(listenerThreadStart);
                listenerThread.Start();
            }

            private void handleIncomingData(string senderId, byte[] data)
            {
                if(parent.OnIncomingData != null)
                {
                    parent.OnIncomingData(data);
                }
            }

            /// <summary>
            /// Clears the listener flag before stopping the client. The listener thread is not
            /// joined.
            /// </summary>
            public void Dispose()
            {
                this.isRunning = false;

                if (RelayClient != null)
                {
                    RelayClient.Stop();
                }

                if (Consumer != null)
                {
                    Consumer.Dispose();
                    Consumer = null;
                }
            }
        }

        /// <summary>
        /// Invoked on listener threads, so handlers may run at the same time as each other and as
        /// Send.
        /// </summary>
        public Action<byte[]> OnIncomingData;

        private string senderId;
        private bool isRunning;
        /// <summary>
        /// Incremented once per Send. Being a ushort, it wraps from 65535 back to 0.
        /// </summary>
        private ushort sequenceNumber = 0;

        private IClientSystem clientSystem;

        private object sync = new object();
        Dictionary<string, RelayCloudData> relayCloudConsumers = new Dictionary<string, RelayCloudData>();

        private IPEndPoint mainRelayAddress;
        private RelayCloudData mainRelayCloudData;

        //by default all crypto streams are encrypted with server key (must match with relay server for success)
        private byte[] securityKey { get { return clientSystem.ServerSecurityKey; } }

        public RelayCloudConsumerClient()
        {
        }

        public void SetRequiredServices(string senderId, IClientSystem clientSystem)
        {
            this.senderId = senderId;
            this.clientSystem = clientSystem;

            // When already running, restarting drops the cached consumers built with the old
            // senderId and recreates the main relay.
            if(isRunning)
            {
                Stop();
                Start();
            }
        }

        public void ClearAllRelayCache()
        {
            clearAllRelayCache();
        }

        public void Send(string relayServiceId, byte[] packet, string[] receiverLogins)
        {
            if (isRunning == false)
                throw new ArgumentException("RelayCloudConsumer client is not running.");

            // An empty receiver list sends nothing and does not advance the sequence number.
            if (receiverLogins.Length == 0)
                return;

            // The named relay service takes priority. The main relay is used only when that lookup
            // yields null and a main address has been set; otherwise the packet is dropped
            // silently.
            var consumer = getRelayConsumer(relayServiceId);
            if (consumer != null)
            {
                FuzzyTransferUtils.SendDataViaUDP(consumer, sequenceNumber++, senderId, packet, securityKey, receiverLogins);
            }
            else if(mainRelayCloudData != null && mainRelayAddress != null)
            {
                FuzzyTransferUtils.SendDataViaUDP(mainRelayCloudData.RelayClient, mainRelayAddress, sequenceNumber++, senderId, packet, securityKey, receiverLogins);
            }
        }

        private RelayConsumer getRelayConsumer(string relayServiceId)
        {
            // A null or empty id skips the cloud lookup, which sends the packet through the main
            // relay.
            if (string.IsNullOrEmpty(relayServiceId))
                return null;

            var relayData = getRelayCloudData(relayServiceId);

            if (relayData != null)
            {
                return (RelayConsumer) relayData.Consumer.CustomEngine;
            }

            return null;
        }

        public void Start()
        {
            lock (sync)
            {
                // Calling Start while running is allowed: the main relay is disposed and rebuilt,
                // but cached named relays are kept.
                if (isRunning == false)
                {
                    isRunning = true;
                }

                disposeMainRelayCloudData();
                mainRelayCloudData = new RelayCloudData(this);
            }
        }

        private void disposeMainRelayCloudData()
        {
            //clean up the relay cloud data
            if (mainRelayCloudData != null)
            {
                mainRelayCloudData.Dispose();
                mainRelayCloudData = null;
            }
        }

        private RelayCloudData getRelayCloudData(string relayServiceId)
        {
            // This check runs outside the lock, so a concurrent Stop can still let one consumer be
            // created and cached after the cache is cleared.
            if(isRunning == false)
                return null;

            lock (sync)
            {
                if (relayCloudConsumers.ContainsKey(relayServiceId))
                    return relayCloudConsumers[relayServiceId];
                else
                {
                    var consumerService = clientSystem.CloudManagementConsumerService;
                    // Returns null when the client system has no consumer service, so Send falls
                    // back to the main relay.
                    if (consumerService == null)
                        return null;

                    RelayCloudData relayCloudConsumer = new RelayCloudData(this, relayServiceId, consumerService);
                    relayCloudConsumers[relayServiceId] = relayCloudConsumer;
                    return relayCloudConsumer;
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                // The named relays are cleared only on a running to stopped transition, but the
                // main relay is disposed on every call.
                if (isRunning == true)
                {
                    isRunning = false;
                    clearAllRelayCache();
                }

                disposeMainRelayCloudData();
            }
        }

        private void clearAllRelayCache()
        {
            lock(sync)
            {
                foreach(KeyValuePair<string, RelayCloudData> kvp in relayCloudConsumers)
                {
                    RelayCloudData relayCloudConsumer = kvp.Value;

                    // A failing Dispose is logged so the remaining relays are still disposed and
                    // the dictionary is still cleared.
                    try
                    {
                        if (relayCloudConsumer != null)
                        {
                            relayCloudConsumer.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.Devel.CriticalWriteException(e);
                    }
                }

                relayCloudConsumers.Clear();
            }
        }

        public void SetMainRelayAddress(IPEndPoint mainRelayAddress)
        {
            this.mainRelayAddress = mainRelayAddress;
        }

        public void AttemptToActivateRelayService(string relayServiceId)
        {
            if (isRunning == false)
                return;

            // Sends an empty packet addressed to this sender alone, which creates and caches the
            // consumer for the relay service as a side effect.
            Send(relayServiceId, new byte[0], new string[] { senderId });
        }
    }
}
