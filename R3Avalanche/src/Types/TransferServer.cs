/*
 * Listens for TransferClient connections on a background thread and handles each one as a
 * ThreadManager task. It either receives an upload into a temporary file or streams a registered
 * file back as a download. PrepareSendingData offers a file by storing it under a new GUID in
 * hostedDownloads, guarded by transferLock, and the first download request for that id removes the
 * entry. Both directions use the same '|'-separated handshake and chunked AES scheme as the
 * client, with the key derived from securityKey and the transfer id. Finished transfers are
 * reported through OnTransferFinished, and a failure to open the listener through OnStartFailure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    public class TransferServer
    {
        private TcpListener incomingTransferListener;
        private Thread transferThread;
        /// <summary>
        /// Volatile so the listening thread sees Stop's update without a lock; it also keeps a
        /// second Start from launching another thread.
        /// </summary>
        private volatile bool transferRunning = false;
        /// <summary>
        /// Holds the configured port until the listener starts, then the port actually bound, which
        /// differs when 0 asks the OS for any free port.
        /// </summary>
        private int listenerPort;
        private byte[] securityKey;
        /// <summary>
        /// Guards hostedDownloads, which PrepareSendingData writes on the caller's thread and
        /// per-connection tasks read and modify.
        /// </summary>
        private object transferLock = new object();
        /// <summary>
        /// Maps a transfer id to the path of the file to serve; an entry is removed when it is
        /// first requested.
        /// </summary>
        private Dictionary<string, string> hostedDownloads = new Dictionary<string, string>();
        /// <summary>
        /// Runs one task per accepted connection; a new manager is created on each start and
        /// disposed on stop.
        /// </summary>
        private ThreadManager threadManager;

        public TransferServer(int port, byte[] securityKey)
        {
            this.securityKey = securityKey;
            this.listenerPort = port;
        }

        private void startTransferThread()
        {
            if (!transferRunning)
            {
                transferRunning = true;

                threadManager = new ThreadManager();

                transferThread = new Thread(listeningMainThread);
                transferThread.Name = "TransferServer transfer";
                transferThread.Start();
            }
        }

        /// <summary>
        /// The order matters: the flag is cleared, then the listener thread is joined so no new
        /// task can be added, and only then are running tasks aborted and the manager disposed.
        /// Join returns once the loop sees the flag, which it checks at least every 500 ms while
        /// idle.
        /// </summary>
        private void stopTransferThread()
        {
            if (transferRunning)
            {
                transferRunning = false;
                if (transferThread != null)
                {
                    transferThread.Join();
                    transferThread = null;
                }
                if (threadManager != null)
                {
                    threadManager.AbortAllTasks();
                    threadManager.Dispose();
                    threadManager = null;
                }
            }
        }

        /// <summary>
        /// Runs on transferThread. If the listener cannot be created, OnStartFailure fires and the
        /// thread ends without entering the accept loop.
        /// </summary>
        private void listeningMainThread()
        {
            // Initialize server first.
            try
            {
                initIncomingTransferListener();
            }
            catch (Exception ex)
            {
                fireOnStartFailure(ex);
                return;
            }

            while (transferRunning)
            {
                try
                {
                    // Pending is polled instead of blocking on accept, so the loop wakes at least
                    // every 500 ms to notice that transferRunning has turned false.
                    if (incomingTransferListener.Pending())
                    {
                        TcpClient connection = incomingTransferListener.AcceptTcpClient();
                        connection.Client.Blocking = true;

                        if (ConfigUtils.IsAppSettingTrue("TransferServer_NoDelay"))
                            connection.Client.NoDelay = true;
                        Devel.LogInfo("TransferServer_NoDelay is {0}", connection.Client.NoDelay);

                        // Each connection gets its own task so a long transfer does not hold up
                        // new accepts; with no manager, the connection is closed at once.
                        if (threadManager != null)
                            threadManager.AddTask(() => handleIncomingTcpClient(connection));
                        else
                            connection.Close();
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
                catch (Exception e)
                {
                    // An error in one iteration is logged and the loop keeps listening.
                    Devel.CriticalWriteException(e);
                }
            }

            // Reached only once the loop ends; this also removes the firewall rule.
            closeIncomingTransferListener();
        }

        private void fireOnStartFailure(Exception ex)
        {
            if (OnStartFailure != null)
            {
                OnStartFailure(ex);
            }
        }
        
        /// <summary>
        /// Reads the header the client sends first: the transfer id up to '|', then the direction
        /// up to '|'. Any failure is logged, and the connection is closed in finally in every case.
        /// </summary>
        private void handleIncomingTcpClient(TcpClient connection)
        {
            try
            {
                connection.Client.Blocking = true;
                connection.Client.SendTimeout = (int)NetworkConstants.TRANSFER_TIMEOUT_TIME.TotalMilliseconds;
                connection.Client.ReceiveTimeout = (int)NetworkConstants.TRANSFER_TIMEOUT_TIME.TotalMilliseconds;

                string currentTransferId = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);
                string directionString = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);

                // Parsing ignores case, so "upload" and "Upload" both match; a name outside the
                // enum throws ArgumentException, which the catch below logs.
                var direction = (TransferDirectionType) Enum.Parse(typeof (TransferDirectionType), directionString, true);
                switch (direction)
                {
                    case TransferDirectionType.Upload:
                        handleIncomingUpload(currentTransferId, connection);
                        break;
                    case TransferDirectionType.Download:
                        handleIncomingDownload(currentTransferId, connection);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                Devel.CriticalWriteException(e);
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Serves one registered file: it takes the id out of hostedDownloads under the lock,
        /// replies "OK|size|" or "REFUSED|", then streams encrypted chunks that the client decrypts
        /// and trims.
        /// </summary>
        private void handleIncomingDownload(string transferId, TcpClient connection)
        {
            string fileName = null;
            // Looking up and removing the entry under one lock means each id is served once, even
            // if two requests arrive together.
            lock (transferLock)
            {
                // Get download file name
                if (hostedDownloads.ContainsKey(transferId))
                {
                    fileName = hostedDownloads[transferId];
                    hostedDownloads.Remove(transferId);
                }
            }

            // An unknown or already served id gets "REFUSED|", which the client reports as a
            // download that is not available.
            if (string.IsNullOrEmpty(fileName))
            {
                // Send back status.
                connection.Client.Send(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}|", "REFUSED")));
                connection.Client.Disconnect(true);
                connection.Close();
                return;
            }

            FileInfo fileInfo = new FileInfo(fileName);
            // The announced size is the file length at this moment, and the send loop stops once
            // this many bytes have been read.
            long fileSize = fileInfo.Length;
            // Send back status.
            connection.Client.Send(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}|{1}|", "OK", fileSize)));

            // Prepare file streaming
            byte[] buffer = new byte[51184];
            byte[] aes16BytesKey = generateAes16BytesKey(transferId);

            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int transferred = 0;
                while (transferred < fileSize)
                {
                    // Zero-padding turns a short last read into a full buffer, so each chunk
                    // encrypts to CHUNK_SIZE_BYTES.
                    Array.Clear(buffer, 0, buffer.Length);
                    int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    // If the file ends before the announced size, the method returns without
                    // firing OnTransferFinished or deleting the file.
                    if (bytesRead == 0)
                        return;

                    byte[] transmitBuffer = AesUtils.EncryptBytes(aes16BytesKey, buffer);
                    if (transmitBuffer.Length != NetworkConstants.CHUNK_SIZE_BYTES)
                    {
                        Devel.DebuggerBreak();
                        throw new ArgumentException("Encrypted block is not same as chunk size.");
                    }

                    int send = 0;
                    // A partial send is continued from the offset until the whole chunk is
                    // written; a zero return waits 1 ms and tries again.
                    while (send < NetworkConstants.CHUNK_SIZE_BYTES)
                    {
                        int bufferSent = connection.Client.Send(transmitBuffer, send, NetworkConstants.CHUNK_SIZE_BYTES - send, SocketFlags.None);
                        if (bufferSent > 0)
                        {
                            send += bufferSent;
                        }
                        else if (bufferSent < 0)
                        {
                            throw new ArgumentException("Avalanche encounter networking problem.");
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }

                    transferred += bytesRead;
                }
            }

            // The finished event fires after the last chunk has been handed to the socket. Temp
            // files are deleted once the handlers return, so handlers must not hold on to the
            // path.
            fireOnTransferFinished(transferId, TransferDirectionType.Download, fileName);

            if (FileUtils.IsTempFile(fileName))
            {
                FileUtils.FileDelete(fileName);
            }
        }

        /// <summary>
        /// Uses the same derivation as TransferClient.generateAes16BytesKey, and the two must stay
        /// identical: the shared key plus the serialized transfer id with its hash code, hashed
        /// with MD5 into a 16-byte AES key.
        /// </summary>
        private byte[] generateAes16BytesKey(string transferId)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(securityKey);
            SerializeUtilsRawElement.SerializeString(ref bytes, transferId + transferId.GetHashCode());
            MD5 sha256 = MD5.Create();
            return sha256.ComputeHash(bytes.ToArray());
        }

        private void fireOnTransferFinished(string transferId,  TransferDirectionType transferDirection, string localFile)
        {
            if (OnTransferFinished != null)
            {
                OnTransferFinished(transferId, transferDirection, localFile);
            }
        }

        /// <summary>
        /// Receives the uploaded file from the transfer client on a remote computer into a temporary file.
        /// This method should be called on a separate incoming client thread.
        /// </summary>
        private void handleIncomingUpload(string transferId, TcpClient connection)
        {
            // The buffer holds exactly one encrypted chunk, matching what the client sends.
            byte[] buffer = new byte[NetworkConstants.CHUNK_SIZE_BYTES];
            byte[] aes16ByteKey = generateAes16BytesKey(transferId);

            // Wait for file size. After file size (in bytes), there will be a '|' symbol.
            int resultSize;
            // A size token that is not an int gets "REFUSED|"; any parsed int is answered with
            // "OK|" without further checks.
            if (Int32.TryParse(NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME), out resultSize))
            {
                // Confirm that the file size received is or is not acceptable. 
                connection.Client.Send(System.Text.Encoding.UTF8.GetBytes(string.Format("{0}|", "OK")));

                int transferred = 0;
               
                string tempFile = FileUtils.GetTempFileName();

                using (FileStream file = new FileStream(tempFile, FileMode.Create))
                {
                    while (transferred < resultSize)
                    {
                        int acknowledgedBufferSize = 0;
                        // Receive may return part of a chunk, so the loop fills it from the
                        // offset. A zero return means the client closed early, which throws, and
                        // handleIncomingTcpClient catches and logs that.
                        while (acknowledgedBufferSize < NetworkConstants.CHUNK_SIZE_BYTES)
                        {
                            int bufferReceived = connection.Client.Receive(buffer, acknowledgedBufferSize, NetworkConstants.CHUNK_SIZE_BYTES - acknowledgedBufferSize, SocketFlags.None);
                            if (bufferReceived > 0)
                            {
                                acknowledgedBufferSize += bufferReceived;
                            }
                            else if (bufferReceived < 0)
                            {
                                throw new ArgumentException("Avalanche encounter networking problem.");
                            }
                            else
                            {
                                throw new IOException("Connection closed by remote peer.");
                            }
                        }
                        byte[] receivedBlock = AesUtils.DecryptCipheredBytes(aes16ByteKey, buffer);

                        // It's safe not to check:
                        // 1. If size is unsigned, we won't receive negative numbers.
                        // 2. If size is not unsigned, resultSize is always >= transferred, the loop will yield false earlier.
                        int writeSize = Math.Min(resultSize - transferred, receivedBlock.Length);
                        transferred += writeSize;

                        // Only the bytes still owed are written, which drops the padding of the
                        // last chunk: a 100000-byte upload in 51184-byte blocks writes 51184 bytes
                        // and then 48816.
                        file.Write(receivedBlock, 0, writeSize);
                        file.Flush();
                    }
                }

                try
                {
                    // The handler runs before ACCEPTED is sent, so the client waits for it. Any
                    // exception it throws goes back as "Error: message|", which the client turns
                    // into its failure text. The temp file is left for the handler to deal with.
                    fireOnTransferFinished(transferId, TransferDirectionType.Upload, tempFile);
                    connection.Client.Send(Encoding.UTF8.GetBytes(string.Format("{0}|", "ACCEPTED")));
                }
                catch (System.OutOfMemoryException oomex)
                {
                    Devel.CriticalWriteException(oomex);
                    connection.Client.Send(Encoding.UTF8.GetBytes(String.Format("Error: {0}|", "Avalanche run out of memory.")));
                }
                catch (Exception ex)
                {
                    Devel.CriticalWriteException(ex);
                    connection.Client.Send(Encoding.UTF8.GetBytes(string.Format("Error: {0}|", ex.Message ?? "Unknown error.")));
                }
            }
            else
            {
                connection.Client.Send(Encoding.UTF8.GetBytes(string.Format("{0}|", "REFUSED")));
            }
        }

        // initialize import computer's server
        private void initIncomingTransferListener()
        {
            // IPAddress.Any listens on all interfaces. After Start, the bound endpoint gives the
            // real port, which is stored and opened in the firewall.
            incomingTransferListener = new TcpListener(IPAddress.Any, listenerPort);
            incomingTransferListener.Start();
            IPEndPoint local = incomingTransferListener.LocalEndpoint as IPEndPoint;
            if (local != null)
            {
                listenerPort = local.Port;
                FirewallManager.MainInstance.AddPortRule(listenerPort);
            }
            else
                Devel.DebuggerBreak();
        }

        private void closeIncomingTransferListener()
        {
            // Removes the firewall rule for the port recorded at start, then stops the listener.
            FirewallManager.MainInstance.RemovePortRule(listenerPort);
            incomingTransferListener.Stop();
        }

        public int ListenerPort
        {
            // Returns the bound port only after the listener thread has started it; until then it
            // holds the constructor value.
            get { return listenerPort; }
        }

        public byte[] SecurityKey
        {
            get { return securityKey; }
        }

        public event Action<Exception> OnStartFailure;

        public event OnTransferFinished OnTransferFinished;

        public void Start()
        {
            // Starts listening on a background thread and returns at once, so a bind failure
            // arrives later through OnStartFailure.
            startTransferThread();
        }

        public void Stop()
        {
            stopTransferThread();
        }

        /// <summary>
        /// returns the transfer ID
        /// </summary>
        public string PrepareSendingData(string tempFile)
        {
            // A new GUID keys the file in hostedDownloads. The client must ask for it with this
            // id, and a temp file is deleted once it has been served.
            string transferId = newTransferId();
            lock (transferLock)
            {
                hostedDownloads[transferId] = tempFile;
            }
            return transferId;
        }

        public string PrepareReceivingData()
        {
            // Nothing is recorded for receiving: handleIncomingUpload does not look the id up. The
            // id is used to derive the key and is passed to the OnTransferFinished call.
            return newTransferId();
        }

        private static string newTransferId()
        {
            // Guid.ToString() gives the hyphenated 36-character form, which contains no '|' and so
            // fits in the '|'-separated header.
            return Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// localFile is the temp file written for uploads and the served file for downloads.
    /// </summary>
    public delegate void OnTransferFinished(string transferId, TransferDirectionType transferDirection, string localFile);
}
