/*
 * Tests the relay and fuzzy-transfer networking over loopback: RelayServer forwarding UdpFragments
 * between two RelayClients, including forward error correction of damaged datagrams;
 * FuzzyTransferUtils.BlockAndListenIncomingData ending when a peer closes partway through a
 * message; and the UDP and TCP fuzzy-transfer servers delivering a broadcast to the sessions
 * registered for a login. Ports are either chosen by the OS or found free first, and each test
 * polls with short sleeps for the other side to be ready. Received data goes into a
 * BlockingCollection so asserts can wait with a timeout, and clients and servers are stopped in
 * finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using R3.Avalanche.Cloud.RelayEngine;
using R3.Avalanche.Types;
using R3.Avalanche.Types.FuzzyTransferSystem;
using R3.Avalanche.Utils;
using Xunit;

namespace R3.Avalanche.Tests.Sync
{
    public class RelayTests
    {
        /// <summary>
        /// A fixed seed makes Random produce the same bytes, giving reproducible payloads of any
        /// length.
        /// </summary>
        static byte[] payload(int seed, int length)
        {
            var data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Serializes the fragment, adds parity with FECReedSolomon and zeroes lostBytes
        /// consecutive bytes from offset 100; for 104 lost bytes, indices 100..203 are cleared.
        /// </summary>
        static byte[] damagedDatagram(UdpFragment fragment, int lostBytes)
        {
            var encoded = FECReedSolomon.Encode(ProtoSerializerUtils.ToByteArray(fragment));
            for (int i = 0; i < lostBytes; i++)
                encoded[100 + i] = 0;
            return encoded;
        }

        [Fact]
        public void RelayServerCarriesFragmentsBetweenClientsOverUdpAndTheFecRecoversLostBytes()
        {
            // Port 0 lets the OS choose a port, which server.Port then reports.
            using (var server = new RelayServer(0))
            {
                var serverEndPoint = new IPEndPoint(IPAddress.Loopback, server.Port);
                var sender = new RelayClient();
                var receiver = new RelayClient();
                var received = new BlockingCollection<UdpFragment>();
                // The handler is attached before Start, so no fragment arrives unhandled.
                receiver.OnIncomingData += received.Add;
                sender.Start();
                receiver.Start();
                try
                {
                    // the receiver makes itself known to the relay
                    receiver.Send(serverEndPoint, new UdpFragment("receiver", 1, new byte[0], new string[0]));
                    // Waits up to 100 x 20 ms = 2 s for the relay to know the receiver before
                    // anything is sent to it.
                    for (int i = 0; i < 100 && server.EntityCount < 1; i++) Thread.Sleep(20);

                    var first = payload(1, 3000);
                    // Only "receiver" is in the recipient list, so the relay forwards to that
                    // client.
                    sender.Send(serverEndPoint, new UdpFragment("sender", 7, first, new[] { "receiver" }));
                    UdpFragment fragment;
                    Assert.True(received.TryTake(out fragment, 5000));
                    Assert.Equal("sender", fragment.SenderId);
                    Assert.Equal(7, fragment.SequenceNumber);
                    Assert.Equal(first, fragment.Data);

                    // a full part of a larger message fits one datagram and arrives as a part
                    var parts = MultipleUdpFragment.GenerateUdpFragments("sender", 10, payload(3, 2 * UdpFragment.MAX_PAYLOAD_SIZE), new[] { "receiver" });
                    // Only the first of the two parts is sent; it must still be delivered on its
                    // own, marked as part of a 2-part message.
                    sender.Send(serverEndPoint, parts[0]);
                    Assert.True(received.TryTake(out fragment, 5000));
                    Assert.Equal(2, Assert.IsType<MultipleUdpFragment>(fragment).TotalParts);
                    Assert.Equal(parts[0].Data, fragment.Data);

                    // 3000 bytes make 13 codewords of 16 parity bytes: a run of 13 * 8 lost bytes is repaired
                    var second = payload(2, 3000);
                    // A raw UdpClient bypasses RelayClient so a datagram can be damaged after
                    // encoding and sent as it is.
                    using (var raw = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    {
                        // 104 zeroed bytes, inside what the parity can repair, so the original
                        // bytes must come through.
                        var datagram = damagedDatagram(new UdpFragment("sender", 8, second, new[] { "receiver" }), 13 * 8);
                        raw.Send(datagram, datagram.Length, serverEndPoint);
                        Assert.True(received.TryTake(out fragment, 5000));
                        Assert.Equal(8, fragment.SequenceNumber);
                        Assert.Equal(second, fragment.Data);

                        // beyond what the parity repairs, the datagram is dropped rather than delivered damaged
                        datagram = damagedDatagram(new UdpFragment("sender", 9, second, new[] { "receiver" }), 13 * 40);
                        raw.Send(datagram, datagram.Length, serverEndPoint);
                        // A shorter one-second wait is enough, since nothing should arrive.
                        Assert.False(received.TryTake(out fragment, 1000));
                    }
                }
                finally
                {
                    sender.Stop();
                    receiver.Stop();
                }
            }
        }

        [Fact]
        public void ListenerStopsWhenThePeerClosesInTheMiddleOfAMessage()
        {
            // Port 0 lets the OS pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var peer = new TcpClient())
                {
                    peer.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var socket = listener.AcceptSocket())
                    {
                        // one whole message, then one announced as 10 bytes of which 2 come
                        peer.Client.Send(Encoding.ASCII.GetBytes("3|abc10|ab"));
                        // Closing the send side makes the listener reach end of stream after the
                        // two bytes of the unfinished message.
                        peer.Client.Shutdown(SocketShutdown.Send);
                        var received = new List<byte[]>();
                        bool running = true;
                        // running is a captured local passed by ref, so setting it false in the
                        // finally block is visible to the listening loop.
                        var thread = new Thread(() => FuzzyTransferUtils.BlockAndListenIncomingData(ref running, received.Add, () => socket));
                        thread.IsBackground = true;
                        thread.Start();
                        try
                        {
                            // The thread has to return by itself within 5 s, showing the listener
                            // stops at end of stream instead of waiting for the missing bytes.
                            Assert.True(thread.Join(5000));
                            Assert.Equal(new[] { Encoding.ASCII.GetBytes("abc") }, received);
                        }
                        finally
                        {
                            // Stops the loop in case the join timed out.
                            running = false;
                        }
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ALoginSignedInAgainKeepsReceivingBroadcastsWhenItsOldConnectionIsDropped()
        {
            var key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            int port = NetworkUtils.GetFreeLocalPort();
            var server = new UdpFuzzyTransferServer(port, key);
            // Alice signs in twice and the first session is removed before Start, leaving only
            // "second" for her login.
            server.RegisterConnectionSession("first", "alice");
            server.RegisterConnectionSession("second", "alice");
            server.UnregisterConnectionSession("first");
            server.Start();
            // The client connects under connection id "second", the session still registered for
            // alice.
            var client = new UdpFuzzyTransferClient("second", "127.0.0.1", port, key);
            var received = new BlockingCollection<byte[]>();
            client.OnIncomingData += received.Add;
            client.Start();
            try
            {
                // the server learns the client's endpoint from the client's first datagram
                var data = payload(4, 100);
                byte[] got = null;
                // Broadcasts are repeated, up to 50 times with 100 ms waits, because early ones
                // can go out before the server knows the client's endpoint.
                for (int i = 0; i < 50 && got == null; i++)
                {
                    server.Broadcast("bob", new[] { "alice" }, data);
                    received.TryTake(out got, 100);
                }
                Assert.Equal(data, got);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void ATcpClientWhoseStartsFoundNoServerOrWereRefusedReceivesBroadcastsWhenStartedAgain()
        {
            int port = NetworkUtils.GetFreeLocalPort();
            // No server listens on the port yet.
            var client = new TcpFuzzyTransferClient("first", "127.0.0.1", port, new byte[0]);
            var received = new BlockingCollection<byte[]>();
            client.OnIncomingData += received.Add;
            // With nothing listening, the first Start fails to connect.
            Assert.Throws<SocketException>(() => client.Start());
            var server = new TcpFuzzyTransferServer(port, new byte[0]);
            server.Start();
            // Waits up to 2 s for the server's port to accept connections.
            for (int i = 0; i < 100 && !NetworkUtils.IsLocalPortOpen(port); i++) Thread.Sleep(20);
            // the server does not know the connection yet, so it refuses the handshake
            Assert.Throws<ArgumentException>(() => client.Start());
            server.RegisterConnectionSession("first", "alice");
            // After "first" is registered the same client object starts successfully despite its
            // two failed starts.
            client.Start();
            try
            {
                var data = payload(6, 100);
                server.Broadcast("bob", new[] { "alice" }, data);
                byte[] got;
                Assert.True(received.TryTake(out got, 5000));
                Assert.Equal(data, got);
            }
            finally
            {
                client.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void ATcpBroadcastReachesItsReceiversWhenAnotherReceiverHasLeft()
        {
            int port = NetworkUtils.GetFreeLocalPort();
            var server = new TcpFuzzyTransferServer(port, new byte[0]);
            // Only alice has a session; carol has none.
            server.RegisterConnectionSession("first", "alice");
            server.Start();
            for (int i = 0; i < 100 && !NetworkUtils.IsLocalPortOpen(port); i++) Thread.Sleep(20);
            var client = new TcpFuzzyTransferClient("first", "127.0.0.1", port, new byte[0]);
            var received = new BlockingCollection<byte[]>();
            client.OnIncomingData += received.Add;
            client.Start();
            try
            {
                var data = payload(5, 100);
                // Carol is listed before alice, so the missing receiver comes first and must not
                // stop delivery to alice.
                server.Broadcast("bob", new[] { "carol", "alice" }, data);
                byte[] got;
                Assert.True(received.TryTake(out got, 5000));
                Assert.Equal(data, got);
            }
            finally
            {
                client.Stop();
                // The session is removed before the server stops.
                server.UnregisterConnectionSession("first");
                server.Stop();
            }
        }
    }
}
