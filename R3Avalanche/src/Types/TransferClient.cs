/*
 * Moves a file to or from a remote TransferServer over TCP, encrypting each fixed-size chunk with
 * an AES key derived from the shared security key and the transfer id. Each transfer opens its own
 * connection and sends a "transferId|Direction|" header, then follows a '|'-separated text
 * exchange. Uploads announce the size and wait for OK and, at the end, ACCEPTED; downloads wait
 * for OK and the size. UploadData and DownloadData hand their start routines to TransferDetails,
 * which holds the progress, pause and cancel flags that the loops poll and receives the success or
 * failure notices. The last chunk is zero-padded before encryption, and the receiver trims it back
 * to the announced size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// Holds the server endpoint and the shared key for every transfer it starts; each upload or
    /// download gets its own TCP connection.
    /// </summary>
    public class TransferClient
    {
        private string serverAddress;
        private int serverPort;
        private byte[] securityKey;
        
        public TransferClient(string serverAddress, int serverPort, byte[] serverSecurityKey)
        {
            if (NetworkUtils.IsLocalAddress(serverAddress))
                serverAddress = "127.0.0.1";
            
            this.serverAddress = serverAddress;
            this.serverPort = serverPort;
            this.securityKey = serverSecurityKey;
        }
        public void UpdateSecurityKey(byte[] serverSecurityKey)
        {
            // Keys are derived at the start of each transfer, so a new key applies to transfers
            // started afterwards, while running transfers keep the key they already derived.
            this.securityKey = serverSecurityKey;
        }

        private TcpClient createNewTransferConnection(string transferId, TransferDirectionType transferDirectionType)
        {
            // The header names the transfer and its direction as text, such as "id|Upload|". The
            // server reads each field up to '|' and parses the direction ignoring case.
            string tokens = String.Format("{0}|{1}|", transferId, transferDirectionType.ToString());

            TcpClient result = new TcpClient();
            // NoDelay turns off Nagle batching only when the app setting is true; otherwise the
            // socket default stays, and either value is logged.
            if (ConfigUtils.IsAppSettingTrue("TransferClient_NoDelay"))
                result.Client.NoDelay = true;
            Devel.LogInfo("TransferClient_NoDelay is {0}", result.Client.NoDelay);
            // Blocking mode with both timeouts set to TRANSFER_TIMEOUT_TIME makes a stalled Send
            // or Receive throw a SocketException instead of waiting indefinitely.
            result.Client.Blocking = true;
            result.Client.SendTimeout = (int)NetworkConstants.TRANSFER_TIMEOUT_TIME.TotalMilliseconds;
            result.Client.ReceiveTimeout = (int)NetworkConstants.TRANSFER_TIMEOUT_TIME.TotalMilliseconds;
            result.Connect(serverAddress, serverPort);
            result.Client.Send(System.Text.Encoding.UTF8.GetBytes(tokens));
            return result;
        }

        public TransferDetails UploadData(string transferId, string uploadFile)
        {
            // TransferDetails receives startUploading as the routine that performs the upload;
            // this method does not call it directly.
            return TransferDetails.CreateUploadTransfer(transferId,  uploadFile, startUploading);
        }

        private void startUploading(TransferDetails transferDetails)
        {
            // TransferAbortedException and all other exceptions both end as a General failure
            // carrying the exception message, which for a server rejection is the server's own
            // reply text.
            try
            {
                tryUploadingData(transferDetails);
                transferDetails.NotifySucceeded();
            }
            catch (TransferAbortedException e)
            {
                transferDetails.NotifyFailed(e.Message, TransferFailureType.General);
            }
            catch (TransferCancelledException)
            {
                // Transfer has already been cancelled, no need to notify.
            }
            catch (Exception e)
            {
                transferDetails.NotifyFailed(e.Message, TransferFailureType.General);
            }
        }

        /// <summary>
        /// Transfer data from the current exporting file to the importing computer. This method should be called on a separate thread.
        /// If the transfer cannot complete, the exporting process should be aborted.
        /// </summary>
        private void tryUploadingData(TransferDetails transferDetails)
        {
            // FileShare.ReadWrite lets other processes keep the source file open for writing while
            // it is read here.
            using (FileStream fsSource = new FileStream(transferDetails.DataFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The plaintext buffer has a fixed size, and the encrypted form of a full buffer
                // must equal CHUNK_SIZE_BYTES, which the receiver reads as one chunk.
                byte[] buffer = new byte[51184];
                byte[] aesKey = generateAes16BytesKey(transferDetails.TransferId);

                // Progress is reset so a reused TransferDetails counts from zero.
                transferDetails.SizeTransferred = 0;

                TcpClient connection = null;
                try
                {
                    connection = createNewTransferConnection(transferDetails.TransferId, TransferDirectionType.Upload);
                    // After the header, the client sends "size|" and expects "OK", streams the
                    // chunks, then expects "ACCEPTED". Otherwise the server answers "REFUSED" or
                    // "Error: ...|".
                    connection.Client.Send(System.Text.Encoding.UTF8.GetBytes(String.Format("{0}|", transferDetails.TotalTransferSize)));

                    var response = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);
                    if (response != "OK")
                        throw new TransferAbortedException("Server refuse to accept the upload.");

                    // Counts plaintext bytes read from the file, not encrypted bytes sent, because
                    // that is what the announced size measures.
                    int sizeTransferred = 0;
                    while (sizeTransferred < transferDetails.TotalTransferSize)
                    {
                        // Cancellation is checked once per chunk and also while paused, since the
                        // loop returns here after each 100 ms sleep.
                        if (transferDetails.IsCancelled)
                            throw new TransferCancelledException("Transfer is cancelled.");

                        if (transferDetails.IsPaused)
                        {
                            Thread.Sleep(100);
                        }
                        else
                        {
                            // Clearing zero-pads the tail of a short final read, so the last chunk
                            // is still a full buffer and the receiver cuts it back to the
                            // announced size.
                            Array.Clear(buffer, 0, buffer.Length);
                            int size = fsSource.Read(buffer, 0, buffer.Length);
                            if (size == 0)
                                throw new TransferAbortedException("Source file ended before the announced size was sent.");

                            // Each chunk is encrypted on its own with the same key, and the size
                            // check keeps sender and receiver agreed on where chunks begin and
                            // end.
                            byte[] transmitBuffer = AesUtils.EncryptBytes(aesKey, buffer);
                            if (transmitBuffer.Length != NetworkConstants.CHUNK_SIZE_BYTES)
                            {
                                Devel.DebuggerBreak();
                                throw new Exception("The encryption used doesn't produce the same output block size as input block size.");
                            }

                            int acknowledgedSize = 0;
                            // Socket.Send may accept only part of the data, so the loop sends the
                            // rest from the current offset until the whole chunk is out; a zero
                            // return waits 1 ms and tries again.
                            while (acknowledgedSize < NetworkConstants.CHUNK_SIZE_BYTES)
                            {
                                int bufferSent = connection.Client.Send(transmitBuffer, acknowledgedSize, NetworkConstants.CHUNK_SIZE_BYTES - acknowledgedSize, SocketFlags.None);
                                if (bufferSent > 0)
                                {
                                    acknowledgedSize += bufferSent;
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
                            // Progress advances by the bytes read from the file: a 100000-byte
                            // file read with a 51184-byte buffer reports 51184 and then 100000.
                            transferDetails.SizeTransferred += size;
                            sizeTransferred += size;
                        }
                    }

                    // The server runs its finished handler before replying, so this read also
                    // waits for that work; any reply other than ACCEPTED becomes the failure
                    // message.
                    response = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, NetworkConstants.TRANSFER_TIMEOUT_TIME);
                    if (response != "ACCEPTED")
                        throw new TransferAbortedException(response);
                }
                finally
                {
                    // The connection is closed whether the transfer succeeded, failed or was
                    // cancelled.
                    if (connection != null)
                        connection.Close();
                }
            }
        }

        public TransferDetails DownloadData(string transferId)
        {
            return TransferDetails.CreateDownloadTransfer(transferId, startDownloading);
        }
        
        /// <summary>
        /// Client and server derive the key the same way: the shared security key followed by the
        /// serialized transfer id with its hash code appended, hashed with MD5 into the 16 bytes
        /// used as the AES key. If either input differs between the two sides, the chunks do not
        /// decrypt to the original data.
        /// </summary>
        private byte[] generateAes16BytesKey(string transferId)
        {
            List<byte> list = new List<byte>();
            list.AddRange(securityKey);
            SerializeUtilsRawElement.SerializeString(ref list, transferId + transferId.GetHashCode());
            return MD5.Create().ComputeHash(list.ToArray());
        }

        private void startDownloading(TransferDetails transferDetails)
        {
            try
            {
                // The temp file path is attached before the completion steps so that their
                // handlers can find the data.
                string tempFile = tryDownloading(transferDetails);
                transferDetails.SetDataFile(tempFile);
                // This should be performed before the completed event, along with copying to share.
                transferDetails.FireOnTransferCompletedBeforeCompletedEvent();
                transferDetails.NotifySucceeded();
            }
            catch (TransferCancelledException)
            {
                // Transfer has already been cancelled, no need to notify.
            }
            catch (Exception e)
            {
                // Unlike upload failures, download failures are also written to the critical log.
                transferDetails.NotifyFailed(e.Message, TransferFailureType.General);
                Devel.CriticalWriteException(e);
            }
        }

        private string tryDownloading(TransferDetails transferDetails)
        {
            TcpClient connection = null;
            try
            {
                // Sizes are reset so that progress reflects only this attempt until the server
                // announces the real size.
                transferDetails.TotalTransferSize = 0;
                transferDetails.SizeTransferred = 0;

                connection = createNewTransferConnection(transferDetails.TransferId, TransferDirectionType.Download);

                // The status and size tokens use a fixed 20-second limit rather than
                // TRANSFER_TIMEOUT_TIME; the server sends both together as "OK|size|".
                var response = NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, TimeSpan.FromSeconds(20));
                if (response != "OK")
                    throw new TransferAbortedException("The requested download is not available on the server.");

                int resultSize;
                bool sizeReadSuccess = Int32.TryParse(NetworkUtils.ReadUntilSeparator(connection.Client, '|', 256, TimeSpan.FromSeconds(20)), out resultSize);
                if (!sizeReadSuccess)
                    throw new TransferAbortedException("Client is expecting a file size token, but couldn't find any.");

                transferDetails.TotalTransferSize = resultSize;

                byte[] buffer = new byte[NetworkConstants.CHUNK_SIZE_BYTES];
                byte[] aes16BytesKey = generateAes16BytesKey(transferDetails.TransferId);

                // Data goes into a new temp file, and FileMode.Create truncates any existing file
                // at that path.
                string tempFileName = FileUtils.GetTempFileName();
                using (FileStream file = new FileStream(tempFileName, FileMode.Create))
                {
                    int transferred = 0;
                    while (transferred < resultSize)
                    {
                        // While paused, the loop sleeps 100 ms and checks again; cancellation is
                        // examined only when the transfer is not paused.
                        if (transferDetails.IsPaused)
                        {
                            Thread.Sleep(100);
                        }
                        else
                        {
                            if (transferDetails.IsCancelled)
                                throw new TransferCancelledException("Transfer is cancelled.");

                            // Two timers feed StatisticsCollector: one times each Receive call and
                            // the other the whole chunk.
                            Stopwatch chunkTimer = new Stopwatch();
                            chunkTimer.Start();
                            
                            Stopwatch sw = new Stopwatch();
                            int acknowledgedBytes = 0;
                            // Receive can return fewer bytes than asked for, so the loop fills the
                            // buffer from the offset until a whole chunk is present. A zero return
                            // means the peer closed the connection, which aborts the transfer.
                            while (acknowledgedBytes < NetworkConstants.CHUNK_SIZE_BYTES)
                            {
                                sw.Restart();
                                int bytesRead = connection.Client.Receive(buffer, acknowledgedBytes, NetworkConstants.CHUNK_SIZE_BYTES - acknowledgedBytes, SocketFlags.None);
                                long timeElapsed = sw.ElapsedMilliseconds;
                                StatisticsCollector.AddStatistic("Receive piece of chunk", timeElapsed);
                                if (bytesRead > 0)
                                {
                                    acknowledgedBytes += bytesRead;
                                }
                                else if (bytesRead < 0)
                                {
                                    throw new ArgumentException("Avalanche encounter networking problem.");
                                }
                                else
                                {
                                    StatisticsCollector.AddStatistic("Sleep one", 1);
                                    throw new TransferAbortedException("Connection closed before the whole chunk was received.");
                                }
                            }

                            double chunkTimeElapsed = chunkTimer.ElapsedMilliseconds;
                            StatisticsCollector.AddStatistic("Receive whole chunk", chunkTimeElapsed);

                            // The decrypted block may carry zero padding from the last chunk, and
                            // Math.Min limits the write to what is still owed: with 51184-byte
                            // blocks and a 100000-byte file, the second chunk writes 48816 bytes.
                            byte[] receivedBlock = AesUtils.DecryptCipheredBytes(aes16BytesKey, buffer);
                            int writeSize = Math.Min(resultSize - transferred, receivedBlock.Length);
                            transferDetails.SizeTransferred += writeSize;
                            transferred += writeSize;

                            file.Write(receivedBlock, 0, writeSize);
                            // Flushing after each chunk pushes the data to the file as it arrives.
                            file.Flush();
                        }
                    }
                }
                return tempFileName;
            }
            finally
            {
                if (connection != null)
                    connection.Close();
            }
        }

        /// <summary>
        /// Marks failures that the transfer logic detects itself, such as a refusal or a stream
        /// that ends early, as opposed to socket or file errors; being private, it is visible only
        /// inside TransferClient.
        /// </summary>
        private class TransferAbortedException : Exception
        {
            public TransferAbortedException()
            {
            }

            public TransferAbortedException(string message)
                : base(message)
            {
            }

            public TransferAbortedException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            protected TransferAbortedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
