/*
 * UDP client that resolves the server host to an endpoint, preferring IPv4, and sends packets
 * through a socket bound to a free local port. Each packet carries an increasing 16-bit sequence
 * number, the sender ID and the security key. Start sends an empty packet at once, starts a
 * listener thread and arms a one-shot timer that sends another empty packet every minute. The
 * listener passes received payloads to OnIncomingData, and Stop closes the socket and joins the
 * listener. Assigning SecurityKey restarts the client, and UpdateServerName re-resolves the host
 * while keeping the port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;
using Timer = System.Timers.Timer;

namespace R3.Avalanche.Types
{
	public class UdpFuzzyTransferClient : IFuzzyTransferClient
	{
        /// <summary>
        /// 60 × 1000 = 60,000 ms.
        /// </summary>
        private const double PING_INTERVAL_MSEC=60*1000;//one min
	    private string senderId;
        private Timer pingTimer=new Timer();
        private Thread listeningThread;
        private UdpClient client;
        private bool isRunning;
        private object sendLock = new object();
	    private IPEndPoint serverEndPoint;
	    private UInt16 internalSequenceNumber;
        private byte[] securityKey;

        public event FuzzyClientIncomingDataEventHandler OnIncomingData;

        public byte[] SecurityKey
        {
            get
            {
                return securityKey;
            }

            set
            {
                securityKey = value;
                Stop();
                Start();
            }
        }

        /// <summary>
        /// The host is resolved here, so an unknown host makes the constructor throw.
        /// </summary>
        public UdpFuzzyTransferClient(string senderId, string serverHost, int serverPort, byte[] securityKey)
	    {
            this.securityKey = securityKey;
	        updateServerEndPoint(serverHost, serverPort);
            this.senderId = senderId;
            this.pingTimer.AutoReset = false;
	        this.pingTimer.Enabled = false;
	        this.pingTimer.Interval = PING_INTERVAL_MSEC;
            this.pingTimer.Elapsed += pingTimer_Elapsed;
	    }

        private void updateServerEndPoint(string serverHost, int serverPort)
        {
            // Takes the first resolved address. If that address is not IPv4, the first IPv4
            // address in the list replaces it, and a non-IPv4 address is kept only when the list
            // has no IPv4 address.
            IPAddress[] addresses = Dns.GetHostAddresses(serverHost);
            if (addresses.Length == 0)
            {
                Devel.CriticalWriteLine("UdpFuzzyTransferClient: Unable to resolve host {0}", serverHost);
                throw new ArgumentException(string.Format("Unknown hostname {0}.", serverHost));
            }
            IPAddress ip = addresses[0];
            if (ip.AddressFamily != AddressFamily.InterNetwork)
            {
                //'disable' ipv6: try to find ipv4 equivalent
                List<IPAddress> ipv4 = StructureUtils.Filter(addresses, (address) => address.AddressFamily == AddressFamily.InterNetwork);
                if (ipv4.Count > 0)
                {
                    Devel.CriticalWriteLine("UdpFuzzyTransferClient: Switching from ipv6 to ipv4 protocol");
                    ip = ipv4[0];
                }
            }
            serverEndPoint = new IPEndPoint(ip, serverPort);
        }

	    private void pingTimer_Elapsed(object sender, ElapsedEventArgs e)
	    {
	        try
	        {
                Send(new byte[] { });
	        }
	        catch (Exception ex)
	        {
	            Devel.CriticalWriteException(ex);
	        }
	        finally
	        {
	            // With AutoReset off, re-arming in finally is what makes the ping repeat, and it
	            // happens even after a failed send.
	            pingTimer.Start();
	        }
	    }

	    public void Start()
	    {
	        if (!isRunning)
	        {
	            isRunning = true;
	            client = new UdpClient();
	            // Port 0 lets the operating system choose a free local port, and the listener
	            // thread reads from that same socket.
	            client.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                // This first empty packet reaches the server before any data. The UDP server
                // records the source endpoint of every packet from a registered ID, including
                // empty ones, and uses that endpoint as its reply address.
                FuzzyTransferUtils.SendDataViaUDP(client, serverEndPoint, nextSequenceNumber, senderId, new byte[] { }, securityKey, null);
	            // The listener gets the client created in this call rather than reading the field,
	            // which Stop sets to null.
	            listeningThread = new Thread(() => listeningMainThread(client));
	            listeningThread.Name = "UdpFuzzyTC main";
	            listeningThread.Start();
	            pingTimer.Enabled = true;
                pingTimer.Start();
	        }
	    }

	    public void Stop()
	    {
	        if (isRunning)
	        {
	            isRunning = false;
	            pingTimer.Enabled = false;
	            if (client != null)
	            {
	                client.Close();
                    client = null;
	            }
	            if (listeningThread != null)
	            {
	                listeningThread.Join();
                    listeningThread = null;
	            }
	        }
	    }

	    /// <summary>
	    /// Reading this property has a side effect: it returns the current value and then
	    /// increments it, and a UInt16 wraps from 65535 to 0 in an unchecked context.
	    /// </summary>
	    private UInt16 nextSequenceNumber
	    {
	        get { return internalSequenceNumber++; }
	    }

        public void Send(UploadDataRelayPacket packet)
        {
            this.Send(packet.ToBytes(), packet.ReceiverLogins);
        }

        public void Send(byte[] data)
        {
            this.Send(data, null);
        }

        /// <summary>
        /// Each call takes one sequence number under sendLock, so the numbers go out in sending
        /// order. The single-argument overload passes null for the receiver IDs.
        /// </summary>
        public void Send(byte[] data, string[] relayReceiverIds)
        {
            lock (sendLock)
            {
                FuzzyTransferUtils.SendDataViaUDP(client, serverEndPoint, nextSequenceNumber, senderId, data, securityKey, relayReceiverIds);
                Thread.Sleep(1);//such sleep should give enough resource for the 'receive' thread
            }
        }

        /// <summary>
        /// Re-resolves only the host and keeps the current port. The socket is not reopened.
        /// </summary>
        public void UpdateServerName(string serverName)
        {
            updateServerEndPoint(serverName, this.serverEndPoint.Port);
        }

        private void listeningMainThread(UdpClient client)
        {
            FuzzyTransferUtils.BlockAndListenToUdpClient(client, ref isRunning, fireOnIncomingData, securityKey);
        }

        /// <summary>
        /// The sender login and source endpoint are ignored, and only the payload reaches the
        /// handlers on the listener thread. Empty payloads are not filtered out here.
        /// </summary>
        private void fireOnIncomingData(string senderLogin, byte[] data, IPEndPoint incomingEndPoint)
        {
            if (OnIncomingData != null)
            {
                OnIncomingData(data);
            }
        }
	}
}
