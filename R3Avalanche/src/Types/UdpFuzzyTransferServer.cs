/*
 * UDP server on a fixed port that links each registered session to the endpoint its packets come
 * from. RegisterConnectionSession maps a connection ID and a login to a session. Each received
 * packet from a known ID, empty ones included, updates that session's remote endpoint, and
 * non-empty payloads reach OnIncomingData along with the login. Broadcast looks up endpoints by
 * login, gives each its own sequence number and sends through the one shared socket under
 * sendLock. A single listener thread runs while isRunning is true, and the receive loop reads that
 * flag by reference.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public class UdpFuzzyTransferServer : IFuzzyTransferServer
	{
		private object sync = new object();
        /// <summary>
        /// Serializes Broadcast calls on the one shared socket.
        /// </summary>
        private object sendLock = new object();
		private Dictionary<string/*connectionId*/, ConnectionSession> connectionSessionPerConnectionId = new Dictionary<string, ConnectionSession>();
        private Dictionary<string/*login*/, ConnectionSession> connectionSessionPerLogin = new Dictionary<string, ConnectionSession>();
		private Thread listeningThread;
        private UdpClient udpClient;
        private bool isRunning;
		private int listenerPort;
        private byte[] securityKey;
        public event FuzzyServerIncomingDataEventHandler OnIncomingData;

        public UdpFuzzyTransferServer(int listenerPort, byte[] securityKey)
		{
            this.securityKey = securityKey;
			this.listenerPort = listenerPort;
		}

	    public void Start()
		{
		    if (!isRunning)
		    {
		        isRunning = true;
		        // The flag is set before the socket and thread are created, so the listener loop
		        // sees it as true from its first check.
		        startTransferThread();
		    }
		}

	    public void Stop()
		{
		    if (isRunning)
		    {
		        isRunning = false;
                stopTransferThread();
		    }
		}

	    private void startTransferThread()
		{
		    udpClient = new UdpClient(listenerPort);
			listeningThread = new Thread(listeningMainThread);
            listeningThread.Name = "UdpFuzzyTS main";
			listeningThread.Start();
		}

	    private void stopTransferThread()
		{
		    if (listeningThread != null)
		    {
		        listeningThread.Join();
                listeningThread = null;
		    }
	        if (udpClient != null)
	        {
	            udpClient.Close();
                udpClient = null;
	        }
		}

        private void listeningMainThread()
        {
            FuzzyTransferUtils.BlockAndListenToUdpClient(udpClient, ref isRunning, 
                fireOnIncomingData, securityKey);
        }

        public void Broadcast(string senderLogin, string[] receiverLogins, byte[] data)
		{
            var sockets = getReceiverIPEndPoints(receiverLogins);
		    lock (sendLock)
		    {
		        FuzzyTransferUtils.SendDataViaUDP(udpClient, sockets, senderLogin, data, securityKey, receiverLogins);
		    }
		}

        /// <summary>
        /// A login with no session, or whose session has sent nothing since registering, has no
        /// endpoint and is skipped. Each found session's counter is used and then incremented, so
        /// successive broadcasts to one login carry 0, 1, 2 and so on.
        /// </summary>
        private Dictionary<IPEndPoint, UInt16> getReceiverIPEndPoints(string[] logins)
        {
            Dictionary<IPEndPoint, UInt16/*sequence number*/> result = new Dictionary<IPEndPoint, UInt16>();
            foreach (string login in logins)
            {
                ConnectionSession session = null;
                lock (sync)
                {
                    if (connectionSessionPerLogin.ContainsKey(login))
                    {
                        session = connectionSessionPerLogin[login];
                    }
                }
                if (session != null && session.RemoteEndPoint!=null)
                {
                    result[session.RemoteEndPoint] = session.SendSequenceNumber++;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the TCP server, a reused connection ID replaces its session without an error. The
        /// new session has no endpoint until a packet arrives from it.
        /// </summary>
        public void RegisterConnectionSession(string connectionId, string login)
		{
			lock (sync)
			{
			    ConnectionSession session = new ConnectionSession(login, connectionId);
			    connectionSessionPerConnectionId[connectionId] = session;
                connectionSessionPerLogin[login] = session;
			}
		}

        public void UnregisterConnectionSession(string connectionId)
        {
            unregisterConnectionSession(connectionId);
        }

        public void UnregisterConnectionSessionByLogin(string login)
        {
            lock (sync)
            {
                if (connectionSessionPerLogin.ContainsKey(login))
                {
                    ConnectionSession session = connectionSessionPerLogin[login];
                    unregisterConnectionSession(session.ConnectionId);
                }
            }
        }

        /// <summary>
        /// The login entry is removed only while it still points to this session, so an older
        /// session never removes a newer one registered under the same login.
        /// </summary>
        private void unregisterConnectionSession(string connectionId)
        {
            lock (sync)
            {
                if (connectionSessionPerConnectionId.ContainsKey(connectionId))
                {
                    ConnectionSession session = connectionSessionPerConnectionId[connectionId];
                    connectionSessionPerConnectionId.Remove(connectionId);
                    if (connectionSessionPerLogin.ContainsKey(session.Login) && connectionSessionPerLogin[session.Login] == session)
                    {
                        connectionSessionPerLogin.Remove(session.Login);
                    }
                    session.IsRunning = false;
                }
            }
        }

        /// <summary>
        /// The endpoint is recorded before the empty-payload check, so empty start and ping packets
        /// keep it current. Packets from an unregistered ID leave login null and are not raised.
        /// </summary>
        private void fireOnIncomingData(string connectionId, byte[] received_bytes, IPEndPoint incomingEndPoint)
		{
            string login = null;
            lock (sync)
            {
                if (connectionSessionPerConnectionId.ContainsKey(connectionId))
                {
                    ConnectionSession session = connectionSessionPerConnectionId[connectionId];
                    login = session.Login;
                    session.RemoteEndPoint = incomingEndPoint;
                }
            }

            if (received_bytes.Length == 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(login) && OnIncomingData != null)
			{
				OnIncomingData(login, received_bytes);
			}
		}

		/// <summary>
		/// RemoteEndPoint starts null and is set by each packet received under this session's
		/// connection ID. SendSequenceNumber counts broadcasts to this session, starting from 0.
		/// </summary>
		private class ConnectionSession
		{
            public IPEndPoint RemoteEndPoint;
		    public readonly string Login;
            public readonly string ConnectionId;
            public bool IsRunning;
		    public UInt16 SendSequenceNumber;
            public readonly object SendLock = new Object();

            public ConnectionSession(string login, string connectionId)
		    {
		        this.Login = login;
		        this.ConnectionId = connectionId;
		    }
		}
	}
}
