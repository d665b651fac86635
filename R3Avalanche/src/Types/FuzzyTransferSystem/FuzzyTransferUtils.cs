/*
 * Moves byte payloads between peers over two transports. Over TCP, SendData writes an ASCII
 * decimal length and a '|' separator, then the raw bytes. BlockAndListenIncomingData polls a
 * socket, reads each such frame with receiveBytes and passes the body to a handler. Over UDP, a
 * payload is AES-encrypted and split into UdpFragment objects that share one sequence number; for
 * a UdpClient these are protobuf-serialized and Reed-Solomon encoded, and for a relay they are
 * handed over as objects. Receivers group fragments per sender in a UdpFragmentStorage, which
 * rebuilds each payload and releases payloads in sequence order before they are decrypted and
 * handed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types.FuzzyTransferSystem
{
    public static class FuzzyTransferUtils
    {
        /// <summary>
        /// Largest slice, in bytes, passed to a single Send or Receive call for TCP frames;
        /// receiveBytes also uses it as the most characters it reads while looking for the length
        /// separator.
        /// </summary>
        public const int DATA_CHUNK_LENGTH = 256;

        public static void SendData(
            Socket socket,
            byte[] data
            )
        {
            // The header is the payload length in ASCII decimal followed by '|', e.g. "600|" for a
            // 600-byte array, which receiveBytes parses before reading the body; an empty array
            // sends "0|" and no body.
            socket.Send(Encoding.ASCII.GetBytes(string.Format("{0}|", data.Length)));

            var sentDataLength = 0;

            while (sentDataLength < data.Length)
            {
                // Socket.Send may send fewer bytes than asked, so the offset advances by the count
                // actually sent; a 600-byte payload is requested as 256, 256 and 88 bytes when
                // each call sends in full.
                int currentChunkLength = Math.Min(data.Length - sentDataLength, DATA_CHUNK_LENGTH);
                var sent_byte_count = socket.Send(data, sentDataLength, currentChunkLength, SocketFlags.None);
                if (sent_byte_count > 0)
                {
                    sentDataLength += sent_byte_count;
                }
                else if (sent_byte_count < 0)
                {
                    throw new ArgumentException("A networking error has occurred while attempting to transfer data.");
                }
            }
        }

        /// <summary>
        /// Reads one frame written by SendData and returns its body, or null when the announced
        /// length is zero or negative. A malformed header, an early close or a failed read surfaces
        /// as ArgumentException, which BlockAndListenIncomingData treats as the end of the
        /// connection.
        /// </summary>
        static byte[] receiveBytes(Socket socket)
        {
            string lengthToken;
            try
            {
                // Reads the length text up to the '|' separator, bounded by DATA_CHUNK_LENGTH
                // characters and the transfer timeout.
                lengthToken = NetworkUtils.ReadUntilSeparator(socket, '|', DATA_CHUNK_LENGTH,
                    NetworkConstants.TRANSFER_TIMEOUT_TIME);
            }
            catch (ArgumentException e)
            {
                Devel.CriticalWriteException(e);
                // The read error is logged here and rethrown in the type the caller catches.
                throw new ArgumentException("We received illegal token.", e);
            }

            byte[] receivedData = null;
            int dataLength;
            // A non-numeric header throws; a header such as "0" parses but skips the body, so the
            // method returns null.
            if (int.TryParse(lengthToken, out dataLength))
            {
                if (dataLength > 0)
                {
                    // The body is collected into a stream in pieces of at most 256 bytes, because
                    // Receive may return fewer bytes than requested; a 600-byte body needs at
                    // least three reads.
                    var chunkBuffer = new byte[DATA_CHUNK_LENGTH];
                    using (var receivedStream = new MemoryStream())
                    {
                        var receivedDataLength = 0;
                        while (receivedDataLength < dataLength)
                        {
                            var chunkLength = Math.Min(dataLength - receivedDataLength, DATA_CHUNK_LENGTH);
                            var readByteCount = socket.Receive(chunkBuffer, 0, chunkLength,
                                SocketFlags.None);
                            if (readByteCount > 0)
                            {
                                receivedStream.Write(chunkBuffer, 0, readByteCount);
                                receivedDataLength += readByteCount;
                            }
                            else if (readByteCount == 0)
                            {
                                // Receive returning 0 means the peer shut the connection, so the
                                // frame can never be completed.
                                throw new ArgumentException("The connection was closed before all data was received.");
                            }
                            else
                            {
                                throw new ArgumentException("We encounterred networking problem.");
                            }
                        }
                        // Reached only after exactly dataLength bytes have been gathered, since
                        // each read asks for no more than what remains.
                        receivedData = receivedStream.ToArray();
                    }
                }
            }
            else
            {
                throw new ArgumentException("We received illegal token.");
            }
            return receivedData;
        }

        /// <summary>
        /// Runs the TCP receive loop on the caller's thread until is_running is false. The socket
        /// is obtained from createSocket when none is held; if creation throws or yields null, the
        /// method gives up. A broken frame ends the loop. Any other error closes the socket, and
        /// the next pass asks createSocket for a new one.
        /// </summary>
        public static void BlockAndListenIncomingData(ref bool is_running, Action<byte[]> incomingDataHandler,
            ActionWithResult<Socket> createSocket)
        {
            Socket incommingSocket = null;
            while (is_running)
            {
                if (incommingSocket == null)
                {
                    try
                    {
                        incommingSocket = createSocket();
                    }
                    catch (Exception e)
                    {
                        Devel.CriticalWriteException(e);
                    }

                    if (incommingSocket == null)
                    {
                        // Stops for good; the caller sees is_running turn false through the ref
                        // argument.
                        is_running = false;
                        return;
                    }
                }

                // throw out all errors on being in a good enough clean state to continue.
                try
                {
                    // Available is polled so the loop never blocks in Receive while no bytes are
                    // waiting, which lets it notice is_running turning false.
                    if (incommingSocket.Available > 0)
                    {
                        byte[] received_bytes;
                        try
                        {
                            received_bytes = receiveBytes(incommingSocket);
                        }
                        catch (ArgumentException e)
                        {
                            Devel.CriticalWriteException(e);
                            // A bad frame leaves the stream at an unknown position, so the loop
                            // stops and the socket is closed below rather than reading further.
                            break;
                        }

                        if (received_bytes != null)
                        {
                            // handling this request
                            try
                            {
                                // Handler errors are logged and swallowed, so one bad payload does
                                // not end the connection.
                                incomingDataHandler(received_bytes);
                            }
                            catch (Exception e)
                            {
                                Devel.CriticalWriteException(e);
                            }
                        }
                        else
                        {
                            //we use the delay to not generate to excess of requests
                            Thread.Sleep(1);
                        }
                    }
                    else
                    {
                        //relax the thread when there are no incoming connections
                        Thread.Sleep(10);
                    }
                }
                catch (Exception e)
                {
                    // Clearing the reference makes the next iteration call createSocket again.
                    if (incommingSocket != null)
                    {
                        incommingSocket.Close();
                    }
                    incommingSocket = null;
                    Devel.CriticalWriteException(e);
                }
            }

            // Reached when is_running goes false or after a bad frame; the current socket is
            // closed in both cases.
            if (incommingSocket != null)
            {
                incommingSocket.Close();
            }
        }

        /// <summary>
        /// Holds per-sender reassembly and ordering state. TryToMergeData buckets fragments by
        /// sequence number until a payload is complete. handleCompletedUdpFragments then releases
        /// the payload at once, holds it until earlier numbers arrive, or stops waiting after
        /// DROP_TIMEOUT_TIME. Callers hold ProcessLock around TryToMergeData, so a sender's
        /// payloads are released one batch at a time.
        /// </summary>
        private class UdpFragmentStorage
        {
            /// <summary>
            /// How long the expected sequence number may wait without a fragment before buffered
            /// later payloads are released and the gap is skipped.
            /// </summary>
            readonly TimeSpan DROP_TIMEOUT_TIME = TimeSpan.FromMilliseconds(100);

            public object ProcessLock = new object();

            object storageLock = new object();
            Dictionary<ushort, FragmentStorageData> fragmentStorage = new Dictionary<ushort, FragmentStorageData>();

            /// <summary>
            /// The next sequence number that may be released directly; completed payloads with
            /// other numbers wait in completedFuturesData or are dropped.
            /// </summary>
            ushort expectedSequenceNumber;

            /// <summary>
            /// Fully rebuilt payloads whose sequence number is ahead of expectedSequenceNumber,
            /// keyed by that number.
            /// </summary>
            Dictionary<ushort, byte[]> completedFuturesData = new Dictionary<ushort, byte[]>();
            bool isFirstTime = true;
            /// <summary>
            /// A gap between expected and received numbers in this range resets all state; a gap
            /// above OVERFLOW_THRESHOLD is treated as a ushort wrap-around rather than a jump.
            /// </summary>
            const int PACKET_RESET_THRESHOLD = 1000;
            const int OVERFLOW_THRESHOLD = 40000;

            /// <summary>
            /// Returns the payloads ready to deliver in order, or null when nothing can be
            /// delivered yet.
            /// </summary>
            public List<byte[]> TryToMergeData(UdpFragment fragment)
            {
                // check if we have complete 
                List<UdpFragment> completed_list = null;
                lock (storageLock)
                {
                    if (!fragmentStorage.ContainsKey(fragment.SequenceNumber))
                    {
                        fragmentStorage[fragment.SequenceNumber] = new FragmentStorageData();
                    }

                    var storageData = fragmentStorage[fragment.SequenceNumber];
                    var fragments_list = storageData.FragmentsList;
                    fragments_list.Add(fragment);
                    storageData.LastUpdateTime = DateTime.UtcNow;

                    // Gives the expected number a timestamped bucket, so the drop timeout measures
                    // from when that number was first waited on and the later lookup always finds
                    // an entry.
                    if (!fragmentStorage.ContainsKey(this.expectedSequenceNumber))
                    {
                        fragmentStorage[expectedSequenceNumber] = new FragmentStorageData();
                        fragmentStorage[expectedSequenceNumber].LastUpdateTime = DateTime.UtcNow;
                    }

                    // A plain UdpFragment is a whole payload by itself; a MultipleUdpFragment
                    // bucket is complete once its count matches TotalParts, e.g. three of three.
                    var isComplete = (fragment is MultipleUdpFragment)
                        ? fragments_list.Count == ((MultipleUdpFragment) fragment).TotalParts
                        : true;

                    // Removing the bucket means a later fragment with the same sequence number
                    // starts a new one.
                    if (isComplete)
                    {
                        // everything we need to complete the task one way or another.
                        completed_list = fragments_list;
                        //  removing list and lock.
                        fragmentStorage.Remove(fragment.SequenceNumber);
                    }
                }

                return handleCompletedUdpFragments(completed_list, fragment);
            }

            /// <summary>
            /// Decides what to deliver for a just-completed payload. The first payload ever, or one
            /// matching expectedSequenceNumber, is returned at once along with any buffered
            /// successors. One far from the expected number resets state, a later one is buffered,
            /// and an earlier one gets null and is discarded.
            /// </summary>
            List<byte[]> handleCompletedUdpFragments(List<UdpFragment> completed_list, UdpFragment latestUdpFragment)
            {
                if (completed_list == null)
                {
                    return null;
                }

                var receivedData = generateData(completed_list);
                // The first payload sets the baseline: with sequence 41, expectedSequenceNumber
                // becomes 42 and the payload is delivered alone.
                if (isFirstTime)
                {
                    isFirstTime = false;
                    // The ushort cast wraps, so 65535 is followed by 0.
                    this.expectedSequenceNumber = (ushort) (latestUdpFragment.SequenceNumber + 1);
                    return new List<byte[]>
                    {
                        receivedData
                    };
                }

                // In-order arrival: with 10 expected and 11 and 12 buffered, the result is
                // [data10, data11, data12] and 13 becomes expected.
                if (this.expectedSequenceNumber == latestUdpFragment.SequenceNumber)
                {
                    ushort nextExpectedSequenceNumber = (ushort) (this.expectedSequenceNumber + 1);
                    var futuresData = getRelevantFuturesData(ref nextExpectedSequenceNumber);
                    //in-place insertion
                    futuresData.Insert(0, receivedData);

                    this.expectedSequenceNumber = nextExpectedSequenceNumber;
                    return futuresData;
                }

                //overflow check
                if (
                    MathUtils.IsInRange(
                        Math.Abs(this.expectedSequenceNumber - latestUdpFragment.SequenceNumber),
                        PACKET_RESET_THRESHOLD,
                        OVERFLOW_THRESHOLD))
                {
                    // the sequence numbers are too far apart, so we start over.
                    isFirstTime = true;
                    // Reached when the gap falls in the reset range, e.g. 10 expected and 2000
                    // received; all buffered and partial data is dropped, and the next completed
                    // payload becomes the new baseline.
                    completedFuturesData.Clear();
                    fragmentStorage.Clear();
                    return null;
                }

                //at this point we're confident that the data we receive now should be the data we're going to get in the future.
                if (isFutureSeqNumber(latestUdpFragment.SequenceNumber))
                {
                    // save the data in the list of future data to be returned later (for in-order delivery).
                    // if it's already there we're overwriting this.

                    lock (storageLock)
                    {
                        // Late payloads fail isFutureSeqNumber and fall through to return null;
                        // only future ones wait here.
                        completedFuturesData[latestUdpFragment.SequenceNumber] = receivedData;
                    }

                    // we should also check if a specific time elapsed since we receive any missing packet by that time.
                    // if not, we will ignore the missing packet and return the data received so far.
                    bool isDropThresholdPassed = false;
                    lock (storageLock)
                    {
                        // Compares the current time with the timestamp on the bucket for the
                        // expected number, which TryToMergeData creates when missing.
                        isDropThresholdPassed = ((DateTime.UtcNow - fragmentStorage[expectedSequenceNumber].LastUpdateTime) >
                                                 DROP_TIMEOUT_TIME);
                    }
                    // After the timeout, every buffered payload is released in wrap-aware order
                    // and the missing one is skipped: with 10 expected and 12 and 13 buffered, the
                    // result is [data12, data13] and 14 becomes expected.
                    if (isDropThresholdPassed)
                    {
                        ushort nextExpectedSequenceNumber = (ushort) (this.expectedSequenceNumber + 1);
                        var futuresData = getRelevantFuturesData(ref nextExpectedSequenceNumber);
                        this.expectedSequenceNumber = nextExpectedSequenceNumber;

                        return futuresData;
                    }
                }
                return null;
            }

            /// <summary>
            /// True when seq_number is ahead of the expected number within OVERFLOW_THRESHOLD,
            /// counting a wrap. With 10 expected, 15 is ahead and 5 is not. With 65530 expected, 3
            /// is ahead, because the raw gap of 65527 exceeds 40000.
            /// </summary>
            bool isFutureSeqNumber(ushort seq_number)
            {
                if (this.expectedSequenceNumber <= seq_number &&
                    (seq_number - this.expectedSequenceNumber) <= OVERFLOW_THRESHOLD)
                {
                    return true;
                }

                if (seq_number < this.expectedSequenceNumber && (this.expectedSequenceNumber - seq_number) > OVERFLOW_THRESHOLD)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Drains completedFuturesData into a list ordered by sequence number, starting at
            /// nextExpectedSequenceNumber and wrapping past 65535. It sets
            /// nextExpectedSequenceNumber to one past the last number delivered. With nothing
            /// buffered, it returns an empty list and leaves the number unchanged.
            /// </summary>
            List<byte[]> getRelevantFuturesData(ref ushort nextExpectedSequenceNumber)
            {
                var array_list = new List<byte[]>();
                //pick items from completedFuturesData.
                //items should be picked in-order until the maximum index is the next expected data (expectedSequenceNumber)
                // to avoid overflow then the smaller expected sequence number
                // 5, 6, 7, 65535 -> it should go like 65535, 5, 6, 7

                lock (storageLock)
                {
                    var futures = new List<ushort>(completedFuturesData.Keys);
                    if (futures.Count > 0)
                    {
                        // first order the data
                        futures.Sort();

                        // Index of the first buffered number at or above
                        // nextExpectedSequenceNumber; -1 when all are below it.
                        int switchIndex = -1;

                        for (var i = 0; i < futures.Count; i++)
                        {
                            var seq_num = futures[i];
                            if (nextExpectedSequenceNumber <= seq_num)
                            {
                                switchIndex = i;
                                break;
                            }
                        }

                        List<ushort> part1 = null;
                        if (switchIndex != -1) // this means that we have a small sequence number on the list of futures.
                        {
                            // Numbers from switchIndex on come first and the smaller, wrapped
                            // numbers follow: with 65535 next and keys 5, 6, 7 and 65535, part1 is
                            // [65535], part2 is [5, 6, 7], and 8 becomes next.
                            part1 = new List<ushort>(futures);
                            part1.RemoveRange(0, switchIndex);
                        }
                        var part2 = new List<ushort>(futures);
                        // Without a switch point, part2 keeps every sorted key, so all buffered
                        // numbers are treated as wrapped and delivered in ascending order.
                        if (switchIndex != -1)
                        {
                            part2.RemoveRange(switchIndex, futures.Count - switchIndex);
                        }

                        futures.Clear();
                        if (part1 != null)
                        {
                            futures.AddRange(part1);
                        }
                        futures.AddRange(part2);

                        // conver each sequence number to their respective buffered data
                        for (var i = 0; i < futures.Count; i++)
                        {
                            var sequence_number = futures[i];
                            array_list.Add(completedFuturesData[sequence_number]);
                        }

                        completedFuturesData.Clear();

                        // The next expected number follows the last one delivered, not the one
                        // that was missing.
                        var lastSequenceNumber = futures[futures.Count - 1];
                        //seq_number plus 1 == next
                        nextExpectedSequenceNumber = (ushort) (lastSequenceNumber + 1);
                    }
                }

                return array_list;
            }

            class FragmentStorageData
            {
                public DateTime LastUpdateTime;
                public List<UdpFragment> FragmentsList = new List<UdpFragment>();
            }

            /// <summary>
            /// Rebuilds a payload from a complete bucket. A lone plain fragment yields its Data, or
            /// an empty array when Data is null; otherwise the MultipleUdpFragment parts are merged
            /// by PartNumber. A merge error is logged and gives null, which callers skip.
            /// </summary>
            byte[] generateData(List<UdpFragment> completed_list)
            {
                if (completed_list.Count == 1)
                {
                    var fragment = completed_list[0];
                    var is_normal_fragment = !(fragment is MultipleUdpFragment);
                    if (is_normal_fragment)
                    {
                        return fragment.Data ?? new byte[0];
                    }
                }

                try
                {
                    return
                        MultipleUdpFragment.TryToMergesFragments(
                            StructureUtils.ConvertAll(
                                StructureUtils.Filter(completed_list, udp => udp is MultipleUdpFragment),
                                udp => (MultipleUdpFragment) udp)
                            );
                }
                catch (Exception e)
                {
                    Devel.CriticalWriteException(e);
                }

                return null;
            }
        }

        /// <summary>
        /// Bundles one received datagram with the storage, handler and key needed to process it
        /// later from the queue.
        /// </summary>
        class IncomingUdpData
        {
            public IPEndPoint RemoteEndPoint;
            public byte[] Data;
            public byte[] SecurityKey;
            public Dictionary<IPEndPoint, UdpFragmentStorage> FragmentStorage;
            public Action<string, byte[], IPEndPoint> IncomingDataHandler;

            public IncomingUdpData(
                IPEndPoint remoteEndPoint,
                byte[] received_bytes,
                byte[] securityKey,
                Dictionary<IPEndPoint, UdpFragmentStorage> fragmentStorage,
                Action<string, byte[], IPEndPoint> incomingDataHandler)
            {
                RemoteEndPoint = remoteEndPoint;
                Data = received_bytes;
                SecurityKey = securityKey;
                FragmentStorage = fragmentStorage;
                IncomingDataHandler = incomingDataHandler;
            }
        }
        /// <summary>
        /// Drains every queued datagram; an exception from one item is swallowed so the rest are
        /// still processed.
        /// </summary>
        static void processIncomingUDPData(Queue<IncomingUdpData> broadcastQueue)
        {
            while (broadcastQueue.Count > 0)
            {
                var queueItem = broadcastQueue.Dequeue();
                try
                {
                    handleIncomingFragment(queueItem.RemoteEndPoint, queueItem.Data, queueItem.FragmentStorage, queueItem.IncomingDataHandler, queueItem.SecurityKey);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Polls udpClient until isRunning is false and queues each datagram with its source
        /// endpoint. Decoding, reassembly and delivery happen in processIncomingUDPData, not in
        /// this loop. Reassembly state is keyed by remote IPEndPoint and exists only for the
        /// duration of this call.
        /// </summary>
        public static void BlockAndListenToUdpClient(UdpClient udpClient, ref bool isRunning,
            Action<string, byte[], IPEndPoint> incomingDataHandler, byte[] securityKey)
        {
            var fragmentStorage = new Dictionary<IPEndPoint, UdpFragmentStorage>();

            var broadcastQueue = new QueueBroadcaster<IncomingUdpData>(processIncomingUDPData, "FuzzyTransferUtils.BlockAndListenToUdpClient.queue_broadcaster2");

            while (isRunning)
            {
                try
                {
                    if (udpClient.Available > 0)
                    {
                        // Receive overwrites this placeholder with the datagram's source endpoint.
                        var remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                        var received_bytes = udpClient.Receive(ref remoteEndPoint);
                        var incomingData = new IncomingUdpData(
                            remoteEndPoint,
                            received_bytes,
                            securityKey,
                            fragmentStorage,
                            incomingDataHandler
                            );
                        broadcastQueue.Add(incomingData);
                    }
                    else
                    {
                        // just to relax the thread when there is little to no incoming udp.
                        Thread.Sleep(1);
                    }
                }
                catch (Exception exp)
                {
                    // Receive errors are ignored so the loop keeps running; they are logged only
                    // when a debugger is attached.
                    if (Devel.IsDebuggerAttached())
                    {
                        Devel.CriticalWriteException(exp);
                    }
                }
            }
            // Disposal of the queue is handed to the thread pool, so this method returns without
            // waiting for it.
            ThreadPoolInvoker.Queue(broadcastQueue.Dispose);
        }

        /// <summary>
        /// Turns one raw datagram into delivered payloads: Reed-Solomon decode, protobuf
        /// deserialize into a UdpFragment, then merge in that endpoint's storage. A datagram that
        /// fails decoding is dropped quietly. One that does not deserialize throws, which
        /// processIncomingUDPData swallows.
        /// </summary>
        static void handleIncomingFragment(IPEndPoint remoteEndPoint, byte[] received_bytes,
            Dictionary<IPEndPoint, UdpFragmentStorage> fragmentStorage, Action<string, byte[], IPEndPoint> incomingDataHandler,
            byte[] securityKey)
        {
            byte[] decoded;
            if (!FECReedSolomon.Decode(received_bytes, out decoded))
            {
                 return;
            }
            received_bytes = decoded;

            var fragment = ProtoSerializerUtils.FromByteArray<UdpFragment>(received_bytes);
            if (fragment == null)
            {
                throw new ArgumentException("Bad packet received.");
            }

            UdpFragmentStorage local_fragment_storage;
            // The shared dictionary is locked only to find or create the sender's storage; the
            // merge itself runs under that storage's ProcessLock, so different senders do not
            // block each other.
            lock (fragmentStorage)
            {
                if (!fragmentStorage.ContainsKey(remoteEndPoint))
                {
                    fragmentStorage[remoteEndPoint] = new UdpFragmentStorage();
                }

                local_fragment_storage = fragmentStorage[remoteEndPoint];
            }

            lock (local_fragment_storage.ProcessLock)
            {
                var merged_data_list = local_fragment_storage.TryToMergeData(fragment);
                if (merged_data_list != null)
                {
                    // Null entries come from failed merges and are skipped; each other payload is
                    // decrypted and delivered in list order.
                    merged_data_list.ForEach(datum =>
                    {
                        if (datum != null)
                        {
                            handleIncomingData(fragment.SenderId, datum, incomingDataHandler, remoteEndPoint ,securityKey);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Decrypts a reassembled payload with the key derived from securityKey and passes it to
        /// the handler; a decryption or handler error drops only that payload.
        /// </summary>
        static void handleIncomingData(string senderId, byte[] data, Action<string, byte[], IPEndPoint> incomingDataHandler, IPEndPoint remoteEndPoint, byte[] securityKey)
        {
            try
            {
                var uncipheredData = AesUtils.DecryptCipheredBytes(generateAes16bytesKeys(securityKey), data);
                incomingDataHandler(senderId, uncipheredData, remoteEndPoint);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Convenience overload that wraps one endpoint and its sequence number in a dictionary.
        /// </summary>
        public static void SendDataViaUDP(UdpClient udpClient, IPEndPoint clientEndPoint, ushort sequenceNumber,
            string senderId, byte[] data, byte[] securityKey, string[] relayReceiverIds = null)
        {
            var seqNumberPerEndPoints = new Dictionary<IPEndPoint, ushort>();
            seqNumberPerEndPoints[clientEndPoint] = sequenceNumber;
            SendDataViaUDP(udpClient, seqNumberPerEndPoints, senderId, data, securityKey, relayReceiverIds);
        }

        /// <summary>
        /// Each endpoint gets fragments built with its own sequence number, and a failed Send of
        /// one fragment does not stop the others.
        /// </summary>
        public static void SendDataViaUDP(UdpClient udpClient, Dictionary<IPEndPoint, ushort> seqNumberPerEndPoints,
            string senderId, byte[] data, byte[] securityKey, string[] relayReceiverIds)
        {
            foreach (var valuePair in seqNumberPerEndPoints)
            {
                var end_point = valuePair.Key;
                var udp_fragments_data = generateUdpFragmentsData(valuePair.Value, senderId, data, securityKey,
                    relayReceiverIds);
                udp_fragments_data.ForEach(fragment_data =>
                {
                    try
                    {
                        udpClient.Send(fragment_data, fragment_data.Length, end_point);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Encrypts and fragments the payload, then protobuf-serializes and Reed-Solomon encodes
        /// each fragment. This produces the datagrams that the IPEndPoint overload of
        /// handleIncomingFragment turns back into payloads.
        /// </summary>
        static List<byte[]> generateUdpFragmentsData(ushort sequenceNumber, string senderId, byte[] data, byte[] securityKey, string[] relayReceiverIds)
        {
            var fragmentsList = generateUDPFragments(senderId, data, securityKey, sequenceNumber, relayReceiverIds);

            var udp_fragments_data = new List<byte[]>();

            fragmentsList.ForEach(
                fragment =>
                {
                    var fragment_data = ProtoSerializerUtils.ToByteArray(fragment);
                    fragment_data = FECReedSolomon.Encode(fragment_data);

                    udp_fragments_data.Add(fragment_data);
                }
                );

            // simulateUdpHostileCondition returns the list unchanged.
            udp_fragments_data = simulateUdpHostileCondition(udp_fragments_data);
            return udp_fragments_data;
        }

        /// <summary>
        /// The whole payload is encrypted before splitting, so fragments hold slices of ciphertext
        /// and the receiver must reassemble them before it can decrypt.
        /// </summary>
        static List<UdpFragment> generateUDPFragments(string senderId, byte[] data, byte[] securityKey, ushort sequenceNumber, string[] relayReceiverIds)
        {
            data = AesUtils.EncryptBytes(generateAes16bytesKeys(securityKey), data);
            var fragmentsList = MultipleUdpFragment.GenerateUdpFragments(senderId,
                sequenceNumber, data, relayReceiverIds);
            return fragmentsList;
        }

        /// <summary>
        /// Derives the AES key: the key bytes followed by three Int16 values computed from the
        /// first key byte (0 for an empty key), hashed with MD5, whose 16-byte output suits
        /// AES-128. Sender and receiver both run this derivation, so they must hold the same
        /// securityKey.
        /// </summary>
        static byte[] generateAes16bytesKeys(byte[] securityKey)
        {
            var byte_list = new List<byte>();
            byte_list.AddRange(securityKey);
            var uniqueNumber = securityKey.Length == 0 ? 0 : securityKey[0];
            SerializeUtilsRawElement.SerializeInt16(ref byte_list, (short)uniqueNumber);
            SerializeUtilsRawElement.SerializeInt16(ref byte_list, (short)uniqueNumber.GetHashCode());
            SerializeUtilsRawElement.SerializeInt16(ref byte_list, (short)(uniqueNumber+777));
            return MD5.Create().ComputeHash(byte_list.ToArray());
        }

        static List<byte[]> simulateUdpHostileCondition(List<byte[]> udp_fragments_data)
        {
            return udp_fragments_data;
        }

        /// <summary>
        /// Relay variant: fragments are handed to relayConsumer as objects, without the protobuf
        /// and Reed-Solomon steps of the UdpClient path, and send errors are ignored per fragment.
        /// </summary>
        public static void SendDataViaUDP(RelayConsumer relayConsumer, ushort sequenceNumber,
            string senderId, byte[] data, byte[] securityKey, string[] relayReceiverIds)
        {
            var fragmentsList = generateUDPFragments(senderId, data, securityKey, sequenceNumber, relayReceiverIds);
            fragmentsList.ForEach(fragment_data =>
            {
                try
                {
                    relayConsumer.SendUDP(fragment_data);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Same as the relay consumer overload, but each fragment goes through relayClient to
        /// relayServerAddress.
        /// </summary>
        public static void SendDataViaUDP(RelayClient relayClient, IPEndPoint relayServerAddress, ushort sequenceNumber,
            string senderId, byte[] data, byte[] securityKey, string[] relayReceiverIds)
        {
            var fragmentsList = generateUDPFragments(senderId, data, securityKey, sequenceNumber, relayReceiverIds);
            fragmentsList.ForEach(fragment_data =>
            {
                try
                {
                    relayClient.Send(relayServerAddress, fragment_data);
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Takes fragments from relayClient's OnIncomingData event instead of polling a socket, and
        /// keys reassembly by SenderId rather than endpoint. It blocks the caller, checking
        /// isRunning every 10 ms. The event handler is detached in finally, so the event no longer
        /// reaches this queue once the method exits, even on an exception.
        /// </summary>
        public static void BlockAndListenToUdpClient(RelayClient relayClient, ref bool isRunning,
            Action<string, byte[]> incomingDataHandler, byte[] securityKey)
        {
            var fragmentStorage = new Dictionary<string, UdpFragmentStorage>();

            var broadcastQueue = new QueueBroadcaster<UdpFragment>(fragments =>
            {
                processIncomingUDPData(fragments, fragmentStorage, incomingDataHandler, securityKey);
            }, "FuzzyTransferUtils.BlockAndListenToUdpClient.queue_broadcaster1");

            relayClient.OnIncomingData += broadcastQueue.Add;
            try
            {
                while (isRunning)
                {
                    Thread.Sleep(10);
                }
                ThreadPoolInvoker.Queue(broadcastQueue.Dispose);
            }
            finally
            {
                relayClient.OnIncomingData -= broadcastQueue.Add;
            }
        }

        static void processIncomingUDPData(Queue<UdpFragment> broadcastQueue,
            Dictionary<string, UdpFragmentStorage> fragmentStorage, Action<string, byte[]> incomingDataHandler, byte[] securityKey)
        {
            while (broadcastQueue.Count > 0)
            {
                var fragment = broadcastQueue.Dequeue();
                try
                {
                    handleIncomingFragment(fragment, fragmentStorage, incomingDataHandler, securityKey);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Relay counterpart of the datagram handler: fragments arrive already deserialized, so
        /// only reassembly, decryption and delivery remain. A null fragment throws, which
        /// processIncomingUDPData swallows.
        /// </summary>
        static void handleIncomingFragment(UdpFragment fragment,
            Dictionary<string, UdpFragmentStorage> fragmentStorage, Action<string, byte[]> incomingDataHandler, byte[] securityKey)
        {
            if (fragment == null)
            {
                throw new ArgumentException("Bad packet received.");
            }

            UdpFragmentStorage local_fragment_storage;
            // This is used to lookup the list of already arrived fragment packet from the particular sender
            lock (fragmentStorage)
            {
                var senderId = fragment.SenderId;
                if (!fragmentStorage.ContainsKey(senderId))
                {
                    fragmentStorage[senderId] = new UdpFragmentStorage();
                }

                local_fragment_storage = fragmentStorage[senderId];
            }

            lock (local_fragment_storage.ProcessLock)
            {
                var merged_data_list = local_fragment_storage.TryToMergeData(fragment);

                if (merged_data_list != null)
                {
                    merged_data_list.ForEach(datum =>
                    {
                        if (datum != null)
                        {
                            handleIncomingData(fragment.SenderId, datum, incomingDataHandler, securityKey);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Same as the endpoint overload, but the handler receives no endpoint.
        /// </summary>
        private static void handleIncomingData(string senderId, byte[] data, Action<string, byte[]> incomingDataHandler, byte[] securityKey)
        {
            try
            {
                var uncipheredData = AesUtils.DecryptCipheredBytes(generateAes16bytesKeys(securityKey), data);
                incomingDataHandler(senderId, uncipheredData);
            }
            catch (Exception)
            {
            }
        }
    }
}
