/*
 * TCP client that connects to a transfer server, announces its connection ID as "id|" and keeps
 * the link only when the server answers "OK". Start connects and then launches a listener thread
 * and a one-shot timer that sends an empty payload every 10 seconds while the client runs. The
 * listener loop reads isRunning by reference, so Stop clears that flag, closes the socket and
 * joins the thread. Send and the listener both obtain the socket from getClient, which reconnects
 * when the socket is no longer connected. Received data is handed to OnIncomingData on the thread
 * pool, and assigning SecurityKey restarts the client.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;
using Timer = System.Timers.Timer;

namespace R3.Avalanche.Types
{
	public class TcpFuzzyTransferClient : IFuzzyTransferClient
	{
        private DateTime clientConnectedTime = DateTime.UtcNow;
	    private string serverHost;
		private int serverPort;
        private string connectionId;
        private Timer pingTimer;
        private Thread listeningThread;
        private TcpClient client;
        private bool isRunning;
        private object sendLock = new object();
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
                // This restarts the client. If it was not running, Stop does nothing and Start
                // opens a new connection.
                Stop();
                Start();
            }
        }

        public TcpFuzzyTransferClient(string connectionId, string serverHost, int serverPort, byte[] securityKey)
	    {
	        this.serverHost = serverHost;
	        this.serverPort = serverPort;
            this.connectionId = connectionId;
	        this.securityKey = securityKey;

            pingTimer = new Timer();
            // With AutoReset off, the elapsed handler re-arms the timer itself, so one ping
            // finishes before the next is scheduled.
            pingTimer.AutoReset = false;
            pingTimer.Interval = 10000;
	        pingTimer.Stop();
	        pingTimer.Elapsed += pingTimer_Elapsed;
	    }

	    private void pingTimer_Elapsed(object sender, ElapsedEventArgs e)
	    {
	        try
	        {
                // The empty payload serves as a keep-alive. A failure is only logged, so the timer
                // still gets re-armed below.
                Send(new byte[] { });
	        }
	        catch (Exception ex)
	        {
	            Devel.CriticalWriteException(ex);
	        }
	        // The timer is re-armed only while the client runs, so pinging ends after Stop.
	        if (isRunning && pingTimer != null)
	        {
	            pingTimer.Start();
	        }
	    }

	    public void Start()
	    {
	        if (!isRunning)
	        {
	            // The flag is set before connecting so that the Stop in the catch block, which
	            // acts only while isRunning is true, can reset the client.
	            isRunning = true;
	            try
	            {
	                getClient();
	            }
	            catch
	            {
	                // A start that cannot connect or is refused is undone, so a later Start tries again.
	                Stop();
	                throw;
	            }
	            listeningThread = new Thread(listeningMainThread);
                listeningThread.Name = "TcpFuzzyTC Listener";
	            listeningThread.Start();
                pingTimer.Enabled = true;
	            pingTimer.Start();
	        }
	    }

	    /// <summary>
	    /// Returns the current client while it is still connected. Otherwise it opens a new
	    /// connection, sends the connection ID followed by '|', and reads the reply up to '|' with
	    /// a 256 limit and the transfer timeout. Any reply other than "OK" throws
	    /// ArgumentException.
	    /// </summary>
	    private TcpClient getClient()
	    {
	        if (client != null && client.Connected)
	        {
	            return client;
	        }
	        client = new TcpClient();

            client.Connect(serverHost, serverPort);
	        Socket socket = client.Client;
	        socket.Send(Encoding.ASCII.GetBytes(string.Format("{0}|", connectionId)));
	        string response = NetworkUtils.ReadUntilSeparator(socket, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);
	        if (response != "OK")
	        {
	            throw new ArgumentException("The connection is refused from the server.");
	        }
	        return client;
	    }

	    public void Stop()
	    {
	        if (isRunning)
	        {
	            // The flag is cleared first so that the listener loop, which reads it by
	            // reference, can leave its loop before the Join below.
	            isRunning = false;
                pingTimer.Stop();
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

	    public void Send(byte[] data)
	    {
            // sendLock keeps timer pings and caller sends from interleaving their bytes on the one
            // stream.
            lock (sendLock)
            {
                FuzzyTransferUtils.SendData(getClient().Client, data);
            }
	    }

        /// <summary>
        /// Only the stored host changes. The open connection is kept, and the new name is used the
        /// next time getClient has to connect.
        /// </summary>
        public void UpdateServerName(string serverName)
        {
            this.serverHost = serverName;
        }

        private void listeningMainThread()
	    {
	        FuzzyTransferUtils.BlockAndListenIncomingData(ref isRunning, fireOnIncomingData, () => getClient().Client);
	    }

	    private void fireOnIncomingData(byte[] data)
	    {
	        // Handlers run on the thread pool, so a slow handler does not hold up the listener
	        // thread.
	        ThreadPoolInvoker.Queue(() =>
	        {
	            if (OnIncomingData != null)
	            {
	                OnIncomingData(data);

	            }
	        });
	    }
	}
}
