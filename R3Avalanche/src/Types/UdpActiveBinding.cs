/*
 * Wraps a UdpClient so callers can send datagrams and get incoming ones as an event. Start opens
 * the socket, reads back the real port, adds a firewall rule and starts a ThreadLoop. That loop
 * polls the socket and pushes each datagram into a QueueBroadcaster, which hands queued packets to
 * handleIncomingPacket to raise OnIncomingData. Start, Stop and Dispose all work under the sync
 * lock. Send does nothing unless a client exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    //class that deals with sending and receiving messages over UDP
    public class UdpActiveBinding : IDisposable
    {
        private ThreadLoop listeningThreadLoop;

        private UdpClient udpClient;

        public delegate void OnIncomingDataHandler(IPEndPoint source, byte[] data);
        public event OnIncomingDataHandler OnIncomingData;

        private int port;
        public int Port { get { return port; } }

        IPEndPoint ipEndPoint;

        public UdpActiveBinding() : this(0) { }

        private Object sendLock = new object();

		private Object sync = new object();

        public UdpActiveBinding(int port)
        {
            ipEndPoint = new IPEndPoint(0, port);
            // Negative ports are clamped to 0, so for example -5 becomes 0, which lets the system
            // choose a free port in Start.
            this.port = Math.Max(port, 0);
        }


        public void Start()
        {
			lock(sync)
            {
				// The loop's existence marks a started binding, so repeated Start calls do nothing
				// until Stop clears it.
				if (listeningThreadLoop == null)
				{
					udpClient = new UdpClient(port);
					// When port was 0, this reads back the port the system assigned, so Port and
					// the firewall rule use the real binding.
					port = NetworkUtils.GetLocalPort(udpClient.Client);
					FirewallManager.MainInstance.AddPortRule(Port);
					incomingPacketQueue = new QueueBroadcaster<Tuple<IPEndPoint, byte[]>>(this.handleIncomingPacket, "UdpActiveBinding.incomingPacketQueue");
					listeningThreadLoop = new ThreadLoop(this.doOneUdpListening);
				}
            }

        }

        private QueueBroadcaster<Tuple<IPEndPoint, byte[]>> incomingPacketQueue;

        public void Stop()
        {
            lock (sync)
            {
                // Each part is nulled after it is released, so Stop can run more than once and a
                // later Start can rebuild everything.
                if (incomingPacketQueue != null)
                {
                    incomingPacketQueue.Dispose();
                    incomingPacketQueue = null;
                }
                // The rule is removed for whatever Port currently holds, even if Start never ran.
                FirewallManager.MainInstance.RemovePortRule(Port);

                if (listeningThreadLoop != null)
                {
                    listeningThreadLoop.Dispose();
                    listeningThreadLoop = null;
                }

                if (udpClient != null)
                {
                    udpClient.Close();
                    udpClient = null;

                }
            }
        }

        public void Send(IPEndPoint destination, byte[] data)
        {
            int length = data.Length;
            this.Send(destination, data, length);
        }

        private void Send(IPEndPoint destination, byte[] data, int length)
        {
            // A send before Start or after Stop is dropped silently.
            if (udpClient == null)
            {
                return;
            }
            // Socket errors are swallowed, so a failed send is not reported to the caller.
            try
            {
                // sendLock keeps sends from different threads from running at the same time on the
                // client.
                lock (sendLock)
                {
                    udpClient.Send(data, length, destination);
                }
            }
            catch (Exception )
            {
            }
        }



        void doOneUdpListening()
        {
            if (udpClient == null)
            {
                return;
            }

            // Receive blocks, so it is called only when a datagram is waiting; otherwise the loop
            // sleeps 1 ms instead of spinning.
            if (udpClient.Available > 0)
            {
                // Receive overwrites this placeholder with the sender's address.
                IPEndPoint end_point = new IPEndPoint(IPAddress.Any, 0);
                byte[] received = udpClient.Receive(ref end_point);

                var packet = new Tuple<IPEndPoint, byte[]>(end_point, received);
                incomingPacketQueue.Add(packet);
            }
            else
            {
                Thread.Sleep(1);
            }
        }


        private void handleIncomingPacket(Queue<Tuple<IPEndPoint, byte[]>> broadcastqueue)
        {
            // The whole batch is drained, raising the event once per packet in arrival order.
            while (broadcastqueue.Count > 0)
            {
                Tuple<IPEndPoint, byte[]> packet = broadcastqueue.Dequeue();

                fireOnIncomingData(packet.Item1, packet.Item2);
            }
        }


        private void fireOnIncomingData(IPEndPoint end_point, byte[] received)
        { 
            //fire event
            if (OnIncomingData != null)
                OnIncomingData(end_point, received);
        }

        public void Dispose()
        {
            this.Stop();
            // Clearing the event drops all subscribers once the binding is torn down.
            OnIncomingData = null;
        }
    }

}
