/*
 * UDP relay that forwards each received packet to the other endpoints named in it. Each packet is
 * FEC-decoded and deserialised only to read the sender id and receiver ids. The sender's source
 * address is recorded in relayKnownEntity, and the original bytes go unchanged to each receiver
 * whose address is already known. A client is therefore reachable only after it has sent at least
 * one packet, which RelayConsumer's pings supply. relaySyncLock guards the entity map shared by
 * the receive handler and EntityCount.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using R3.Avalanche.Types;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;


namespace R3.Avalanche.Cloud.RelayEngine
{
    public class RelayServer : IDisposable
    {
        private UdpActiveBinding relayUdpActiveBinding;

        /// <summary>
        /// Latest address seen for one sender id, together with the time it was set.
        /// </summary>
        class EntitySessionData
        {
            public DateTime LastUpdateTimestamp;

            public IPEndPoint RemoteEndPoint { get; private set; }

            public EntitySessionData()
            {

            }

            public void UpdateEndPoint(IPEndPoint endPoint)
            {
                RemoteEndPoint = endPoint;
                LastUpdateTimestamp = DateTime.UtcNow;
            }
        }

        private Object relaySyncLock = new Object();
        /// <summary>
        /// Maps sender id to its session; an entry is added or updated on each packet, and
        /// EntityCount reports how many there are.
        /// </summary>
        private Dictionary<String, EntitySessionData> relayKnownEntity = new Dictionary<string, EntitySessionData>();

        private DateTime lastWriteTime = DateTime.MinValue;

        public RelayServer() : this(0) { }

        public RelayServer(int relayPort)
        {
            relayUdpActiveBinding = new UdpActiveBinding(relayPort);
            relayUdpActiveBinding.OnIncomingData += handleIncomingRelayData;
            relayUdpActiveBinding.Start();
        }

        public int Port
        {
            get
            {
                return relayUdpActiveBinding.Port;
            }
        }

        public int EntityCount
        {
            get
            {
                lock (relaySyncLock)
                {
                    return relayKnownEntity.Count;
                }
            }
        }

        public void Dispose()
        {
            if (relayUdpActiveBinding != null)
            {
                relayUdpActiveBinding.Dispose();
                relayUdpActiveBinding = null;
            }
        }

        
        /// <summary>
        /// Empty or undecodable packets are dropped before any state changes. The sender is
        /// registered before receivers are looked up, and its own id is removed from the receivers
        /// so it does not get its packet back. The still-encoded receivedBytes are forwarded, not
        /// the decoded fragment. For example, a packet from A listing A, B and C, where only B is
        /// known, goes only to B.
        /// </summary>
        private void handleIncomingRelayData(IPEndPoint sourceAddress, byte[] receivedBytes)
        {
            try
            {
                if (receivedBytes.Length == 0) return;

                byte[] decodedUdpFragment;
                if (!FECReedSolomon.Decode(receivedBytes, out decodedUdpFragment)) return;

                UdpFragment udpFragment = decodedUdpFragment.FromByteArray<UdpFragment>();

                string sender_id = udpFragment.SenderId;
                updateEndPoint(sender_id, sourceAddress);

                //send to receivers
                List<String> receivers = new List<string>(udpFragment.Receivers ?? new String[0]);
                receivers.Remove(sender_id);

                List<IPEndPoint> knownFragmentReceiver = getKnownReceiverAddress(receivers.ToArray());
                if (knownFragmentReceiver.Count > 0)
                {
                    foreach (IPEndPoint receiver in knownFragmentReceiver)
                    {
                        relayUdpActiveBinding.Send(receiver, receivedBytes);
                    }
                }
            }
            catch (Exception)
            {
                //ignore it, this socket serves all clients, we don't know which one failed.
            }
        }

        /// <summary>
        /// Receivers never seen as senders are skipped without error.
        /// </summary>
        private List<IPEndPoint> getKnownReceiverAddress(String[] receivers)
        {
            List<IPEndPoint> knownReceiver = new List<IPEndPoint>();
            foreach (string receiver in receivers)
            {
                lock (relaySyncLock)
                {
                    if (relayKnownEntity.ContainsKey(receiver))
                    {
                        EntitySessionData clientInfo = relayKnownEntity[receiver];
                        knownReceiver.Add(clientInfo.RemoteEndPoint);
                    }
                }
            }
            return knownReceiver;
        }

        /// <summary>
        /// The newest source address replaces the old one, so forwarding follows a sender whose
        /// address changes.
        /// </summary>
        private void updateEndPoint(String sender_id, IPEndPoint sourceAddress)
        {
            lock (relaySyncLock)
            {
                //update endpoint
                if (!relayKnownEntity.ContainsKey(sender_id))
                {
                    relayKnownEntity[sender_id] = new EntitySessionData();
                }
                relayKnownEntity[sender_id].UpdateEndPoint(sourceAddress);
            }
        }

    }
}
