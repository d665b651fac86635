/*
 * TCP server that accepts clients on a port, matches each one to a session registered beforehand,
 * and relays data in both directions. RegisterConnectionSession records a session under both its
 * connection ID and its login. A connecting client sends "id|" and gets "OK|" for a known ID or
 * "REFUSED|" otherwise. Each accepted client is handled on the thread pool and reads data until
 * its session stops, and non-empty payloads reach OnIncomingData along with the session's login.
 * Broadcast looks sessions up by login and sends to them in parallel under each session's own
 * lock, and sync guards both maps.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
	public class TcpFuzzyTransferServer : IFuzzyTransferServer
	{
		private object sync = new object();
		/// <summary>
		/// Both maps point to the same session object. When a login registers again under a new ID,
		/// the login entry moves to the new session, while the old ID entry stays in this map.
		/// </summary>
		private Dictionary<string/*connectionId*/, ConnectionSession> connectionSessionPerConnectionId = new Dictionary<string, ConnectionSession>();
        private Dictionary<string/*login*/, ConnectionSession> connectionSessionPerLogin = new Dictionary<string, ConnectionSession>();
		private TcpListener incomingTransferListener;
		private Thread transferThread;
	    private bool isRunning;
		private int listenerPort;
        private byte[] securityKey;

		public event FuzzyServerIncomingDataEventHandler OnIncomingData;

		public TcpFuzzyTransferServer(int listenerPort, byte[] securityKey)
		{
            this.securityKey = securityKey;
			this.listenerPort = listenerPort;
		}

		public void Start()
		{
			startTransferThread();
		}

		public void Stop()
		{
			stopTransferThread();
		}

		public void Broadcast(string senderLogin, string[] receiverLogins, byte[] data)
		{
		    // A failure to one receiver is logged and does not stop the sends to the others. Sends
		    // to different sessions run in parallel, and SendLock keeps two broadcasts from
		    // interleaving on one socket.
		    ParallelUtils.ForEach(getSockets(receiverLogins), session =>
		                                                     {
		                                                         lock (session.SendLock)
		                                                         {
		                                                             try
		                                                             {
		                                                                 FuzzyTransferUtils.SendData(session.Connection.Client, data);
		                                                             }
		                                                             catch (Exception ex)
		                                                             {
		                                                                 Devel.CriticalWriteException(ex);
		                                                             }
		                                                         }
		                                                     });
		}

        /// <summary>
        /// Sessions are collected under sync, so the parallel send works on its own list and not on
        /// the live map.
        /// </summary>
        private List<ConnectionSession> getSockets(string[] logins)
        {
            List<ConnectionSession> result=new List<ConnectionSession>();
            lock (sync)
            {
                foreach (string login in logins)
                {
                    // A login that is not registered (or whose connection has ended) is
                    // skipped, so the other receivers still get the data.
                    ConnectionSession session;
                    if (connectionSessionPerLogin.TryGetValue(login, out session))
                    {
                        result.Add(session);
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// A reused connection ID throws. A reused login does not throw, and the newer session
		/// takes over that login.
		/// </summary>
		public void RegisterConnectionSession(string connectionId, string login)
		{
			lock (sync)
			{
			    if (connectionSessionPerConnectionId.ContainsKey(connectionId))
			    {
			        throw new ArgumentException("This connection id has been used by someone else.");
			    }
                ConnectionSession session = new ConnectionSession(login, connectionId);
			    connectionSessionPerConnectionId[connectionId] = session;
			    connectionSessionPerLogin[login] = session;
			}
		}

	    public void UnregisterConnectionSession(string connectionId)
	    {
	        unregisterConnectionSession(connectionId);
	    }

        /// <summary>
        /// Resolves the login to its current session and removes that session by connection ID; an
        /// unknown login does nothing. Taking sync here and again inside the helper works because
        /// C# locks are reentrant.
        /// </summary>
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
        /// The login entry is removed only while it still points to this session, so dropping an
        /// older session never removes a newer one registered under the same login. IsRunning is
        /// the flag the session's receive loop was given by reference.
        /// </summary>
        private void unregisterConnectionSession(string connectionId)
	    {
	        lock (sync)
	        {
	            if (connectionSessionPerConnectionId.ContainsKey(connectionId))
	            {
	                ConnectionSession session = connectionSessionPerConnectionId[connectionId];
	                connectionSessionPerConnectionId.Remove(connectionId);
	                ConnectionSession loginSession;
	                if (connectionSessionPerLogin.TryGetValue(session.Login, out loginSession) && loginSession == session)
	                {
	                    connectionSessionPerLogin.Remove(session.Login);
	                }
	                session.IsRunning = false;
	            }
	        }
	    }

        private void startTransferThread()
		{
		    if (!isRunning)
		    {
		        isRunning = true;
		        transferThread = new Thread(listeningMainThread);
                transferThread.Name = "TCPFuzzyTS main";
		        transferThread.Start();
		    }
		}

		private void stopTransferThread()
		{
		    if (isRunning)
		    {
				isRunning = false;
		        // Join waits for the listener thread, which checks isRunning at least every 500 ms
		        // while it polls.
		        transferThread.Join();
		    }
		}

	    /// <summary>
	    /// The first loop tries to bind the listener until it succeeds or Stop is called. The
	    /// second loop polls Pending rather than blocking in AcceptTcpClient, so it notices when
	    /// isRunning goes false, and each accepted client goes to the thread pool.
	    /// </summary>
	    private void listeningMainThread()
		{
			while (isRunning)
			{
				try
				{
					initIncomingTransferListener();
				    // Any exception here is logged and the bind is tried again after 100 ms,
				    // including the one makeSurePortOpen builds for a port that could not be
				    // opened.
				    makeSurePortOpen(2000);
                    break;
				}
				catch (Exception ex)
				{
					Devel.CriticalWriteException(ex);
					Thread.Sleep(100);
				}
			}
			while (isRunning)
			{
				try
				{
					if (incomingTransferListener.Pending())
					{
                        var client = incomingTransferListener.AcceptTcpClient();
                        client.Client.Blocking = true;
					    ThreadPoolInvoker.Queue(() => handleIncomingTcpClient(client));
					}
					else
					{
						Thread.Sleep(500);
					}
				}
				catch (Exception ex)
				{
					Devel.CriticalWriteException(ex);
				}
			}
			// Runs once isRunning is false. Errors from stopping the listener are swallowed.
			closeIncomingTransferListener();
		}

	    private void makeSurePortOpen(int msecTimeout)
	    {
	        Utilities.Wait(TimeSpan.FromMilliseconds(msecTimeout), () => !NetworkUtils.IsLocalPortOpen(listenerPort),
	            new Exception(string.Format("Could not open port {0}", listenerPort)));
	    }

        /// <summary>
        /// The ID is read up to '|' with a 256 limit and the transfer timeout. A known ID marks its
        /// session running and attaches this connection, replacing any earlier one, and the reply
        /// is sent after sync is released. The finally block closes the connection whether the
        /// session ended, was refused or failed.
        /// </summary>
        private void handleIncomingTcpClient(TcpClient connection)
        {
            try
            {
                string connectionId = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);

                ConnectionSession session=null;
                lock (sync)
                {
                    if (connectionSessionPerConnectionId.ContainsKey(connectionId))
                    {
                        session = connectionSessionPerConnectionId[connectionId];
                        session.IsRunning = true;
                        session.Connection = connection;
                    }
                }
                if (session != null)
                {
                    connection.Client.Send(Encoding.UTF8.GetBytes("OK|"));
                    executeMainSession(session);
                }
                else
                {
                    connection.Client.Send(Encoding.UTF8.GetBytes("REFUSED|"));
                    connection.Client.Close();
                }
            }
            catch (Exception ex)
            {
                Devel.CriticalWriteException(ex);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// The connection is captured so that the check after the loop can tell whether a reconnect
        /// has since replaced it.
        /// </summary>
        private void executeMainSession(ConnectionSession session)
        {
            TcpClient connection = session.Connection;
            Socket socket = connection.Client;
            FuzzyTransferUtils.BlockAndListenIncomingData(ref session.IsRunning, 
                (data) => fireOnIncomingData(session.Login, data), () => socket);
            // The session leaves both maps once the loop of its current connection ends, so the
            // client must be registered again before it can reconnect.
            lock (sync)
            {
                // Unregisters only when no newer connection has been attached to the session,
                // since a newer handler still uses the session.
                if (session.Connection == connection)
                {
                    unregisterConnectionSession(session.ConnectionId);
                }
            }
        }

        private void fireOnIncomingData(string login, byte[] received_bytes)
		{
            // Empty payloads are dropped here, which includes the empty keep-alives the client
            // sends.
            if (received_bytes.Length == 0)
            {
                return;
            }
            if (OnIncomingData != null)
			{
				OnIncomingData(login, received_bytes);
			}
		}

		private void initIncomingTransferListener()
		{
			// Listens on every local interface at listenerPort.
			incomingTransferListener = new TcpListener(IPAddress.Any, listenerPort);
			incomingTransferListener.Start();
		}

		private void closeIncomingTransferListener()
		{
			try
			{
				incomingTransferListener.Stop();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The two maps and the client's handler thread share this session. IsRunning is a field,
		/// not a property, so that it can be passed by ref to the receive loop.
		/// </summary>
		private class ConnectionSession
		{
		    public readonly string Login;
		    public readonly string ConnectionId;
		    public bool IsRunning;
            public TcpClient Connection;
		    public readonly object SendLock = new Object();

            public ConnectionSession(string login, string connectionId)
		    {
		        this.Login = login;
		        this.ConnectionId = connectionId;
		    }
		}
	}
}
