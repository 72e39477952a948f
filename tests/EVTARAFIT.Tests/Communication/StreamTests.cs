/*
 * Runs the socket, serial and Bluetooth stream classes against real loopback sockets. Covered are
 * the TCP server and client, the UDP sender and listener, SystemIOStreamWrapper over a socket
 * stream, COMPortStream, and BluetoothStream driven through a devices file. Reads happen in the
 * background, so the tests poll with Wait.Until. Most tests check how a stream ends: the peer
 * closes, the stream is disposed, or an open or write fails, and each should produce a single
 * Disposed event with no stray messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Streams;
using InTheHand.Net.Sockets;
using Xunit;

namespace EVTARAFIT.Tests.Communication
{
    public class StreamTests
    {
        [Fact]
        public void TcpServerStream_TcpClientStream_BytesBothWays_ClientCloseDisposesServer()
        {
            int port = Wait.FreeTcpPort();
            // Server and client share one free port. Start on the server begins listening, the
            // client's Start connects, and the server reports IsConnected once it has accepted.
            var server = new TCPServerStream("127.0.0.1", port);
            var client = new TCPClientStream("127.0.0.1", port);
            var atServer = new ByteInbox();
            var atClient = new ByteInbox();
            bool serverDisposed = false;
            server.MessageReceived += atServer.Add;
            client.MessageReceived += atClient.Add;
            server.Disposed += (s, e) => serverDisposed = true;
            try
            {
                Assert.True(server.Start());
                client.Start();
                Assert.True(Wait.Until(() => server.IsConnected));
                Assert.Equal(ConnectionType.TCP, server.ConnectionType);

                client.Send(Encoding.ASCII.GetBytes("ping"));
                Assert.True(Wait.Until(() => atServer.Text == "ping"));
                server.Send(Encoding.ASCII.GetBytes("pong"));
                Assert.True(Wait.Until(() => atClient.Text == "pong"));

                // Closing the client ends the server's read, which disposes the server and raises
                // Disposed. The finally block disposes both again, so a repeated Dispose must not
                // throw.
                client.Dispose();
                Assert.True(Wait.Until(() => serverDisposed));
                Assert.True(server.IsDisposed);
                Assert.False(server.IsConnected);
            }
            finally
            {
                client.Dispose();
                server.Dispose();
            }
        }

        [Fact]
        public void UdpSender_UdpListener_DeliverPayloadAndSenderEndpoint()
        {
            var target = new IPEndPoint(IPAddress.Loopback, Wait.FreeUdpPort());
            var listener = new UDPListener(target);
            var got = new Inbox<IUDPMessage>();
            listener.MessageReceived += got.Add;
            try
            {
                listener.Start();
                // UDPMessage carries its own endpoint, while the plain byte-array Send goes to
                // DefaultEndpoint.
                var sender = new UDPSender { DefaultEndpoint = target };
                sender.Send(new UDPMessage(new byte[] { 1, 2, 3 }, target));
                sender.Send(new byte[] { 4 });

                Assert.True(got.WaitCount(2));
                var msgs = got.Items;
                Assert.Equal(new byte[] { 1, 2, 3 }, msgs[0].Payload);
                Assert.Equal(new byte[] { 4 }, msgs[1].Payload);
                // The listener reports the sender's endpoint: the loopback address on a port other
                // than the target's. Both datagrams show the same endpoint, so one UDPSender sends
                // from a single local socket.
                Assert.Equal(IPAddress.Loopback, msgs[0].Endpoint.Address);
                Assert.NotEqual(target.Port, msgs[0].Endpoint.Port);
                Assert.Equal(msgs[0].Endpoint, msgs[1].Endpoint);
            }
            finally
            {
                listener.Dispose();
            }
        }

        [Fact]
        public void SystemIOStreamWrapper_OverSocketStream_RaisesChunksWritesAndClosesOnDispose()
        {
            using (var pair = new SocketPair())
            {
                var wrapper = new SystemIOStreamWrapper(pair.Server.GetStream(), "socket");
                var got = new ByteInbox();
                bool disposed = false;
                wrapper.MessageReceived += got.Add;
                wrapper.Disposed += (s, e) => disposed = true;

                Assert.True(wrapper.Open());
                pair.Client.GetStream().Write(Encoding.ASCII.GetBytes("hello"), 0, 5);
                Assert.True(Wait.Until(() => got.Text == "hello"));

                wrapper.Send(Encoding.ASCII.GetBytes("back"));
                Assert.Equal("back", Wait.ReadText(pair.Client.GetStream(), 4));

                // Dispose raises Disposed and closes the wrapped socket stream. The client's Read
                // of 0 bytes is the end-of-stream signal of a closed peer.
                wrapper.Dispose();
                Assert.True(disposed);
                Assert.False(wrapper.IsOpen);
                Assert.Equal(0, pair.Client.GetStream().Read(new byte[1], 0, 1));
            }
        }

        [Fact]
        public void TcpServerStream_PortInUse_StartReturnsFalse_WriteFailureDisposesUnlessHandled()
        {
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            try
            {
                int port = ((IPEndPoint)busy.LocalEndpoint).Port;
                var handled = new TCPServerStream("127.0.0.1", port);
                var unhandled = new TCPServerStream("127.0.0.1", port);
                // The listener already holds the port, so Start returns false instead of throwing.
                Assert.False(handled.Start());

                // Nothing is connected, so the writes fail inside Send.
                handled.WriteExceptionThrown += (s, e) => e.Handled = true;
                handled.Send(new byte[] { 1 });
                unhandled.Send(new byte[] { 1 });
                // A handler that sets Handled keeps the failing stream alive, while without one
                // the stream disposes itself. Starting a client against a port with no listener
                // throws SocketException.
                Assert.False(handled.IsDisposed);
                Assert.True(unhandled.IsDisposed);
                Assert.Throws<SocketException>(() => new TCPClientStream("127.0.0.1", Wait.FreeTcpPort()).Start());
                handled.Dispose();
            }
            finally
            {
                busy.Stop();
            }
        }

        /// <summary>Runs the accept that Start queues on the thread pool, at a time the test chooses.</summary>
        private class LateAcceptServer : TCPServerStream
        {
            public LateAcceptServer(int port) : base("127.0.0.1", port) { }
            public void AcceptNow() { Connect(); }
        }

        [Fact]
        public void TcpServerStream_DisposedBeforeItsAcceptRuns_AcceptEndsQuietly()
        {
            // On the thread pool, an exception thrown here would end the process.
            var server = new LateAcceptServer(Wait.FreeTcpPort());
            // Start succeeds and Dispose follows before any accept has run. Running the accept
            // afterwards must return without throwing and leave the server unconnected.
            Assert.True(server.Start());
            server.Dispose();
            server.AcceptNow();
            Assert.False(server.IsConnected);
        }

        [Fact]
        public void SystemIOStreamWrapper_EndOfStreamOrDispose_EndsReadingOnce_RaisesNoEmptyMessage()
        {
            // Covers all four pairings of read-thread mode with which side ends the connection.
            foreach (bool dedicatedThread in new[] { false, true })
            {
                foreach (bool peerCloses in new[] { true, false })
                {
                    using (var pair = new SocketPair())
                    {
                        var wrapper = new SystemIOStreamWrapper(pair.Server.GetStream(), "socket") { UseDedicatedReadThread = dedicatedThread };
                        var got = new Inbox<byte[]>();
                        int disposedCount = 0;
                        wrapper.MessageReceived += got.Add;
                        wrapper.Disposed += (s, e) => System.Threading.Interlocked.Increment(ref disposedCount);
                        Assert.True(wrapper.Open());

                        // Either the peer closes, giving end-of-stream, or the wrapper is disposed
                        // while a read is pending. Both paths must end in exactly one Disposed
                        // event, a closed wrapper and no zero-length message.
                        if (peerCloses) { pair.Client.Close(); } else { wrapper.Dispose(); }
                        Assert.True(Wait.Until(() => wrapper.IsDisposed, 2000), "not disposed, dedicated thread: " + dedicatedThread);
                        // The pause gives any second end-of-read path time to raise a duplicate
                        // Disposed event or an empty message before the counts are checked.
                        System.Threading.Thread.Sleep(300);
                        Assert.False(wrapper.IsOpen);
                        Assert.Empty(got.Items);
                        Assert.Equal(1, disposedCount);
                    }
                }
            }
        }

        [Fact]
        public void UdpListener_Dispose_ReleasesItsPort()
        {
            var endpoint = new IPEndPoint(IPAddress.Loopback, Wait.FreeUdpPort());
            var listener = new UDPListener(endpoint);
            listener.Start();
            listener.Dispose();
            // After Dispose the OS lists no UDP listener on that port, so the socket no longer
            // holds it.
            Assert.DoesNotContain(System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners(), e => e.Port == endpoint.Port);
        }

        [Fact]
        public void ComPortStream_FailedOpens_LeaveNoDataReceivedHandler()
        {
            var port = new System.IO.Ports.SerialPort("/dev/evtara-no-such-port");
            var stream = new COMPortStream("/dev/evtara-no-such-port", port);
            // Three failed opens in a row would leave three DataReceived handlers behind if each
            // attempt attached one before failing.
            for (int i = 0; i < 3; i++)
            {
                Assert.False(stream.Open());
            }
            // Mono's SerialPort keeps the DataReceived handlers in its Component event list, under its data_received key.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var events = (System.ComponentModel.EventHandlerList)typeof(System.ComponentModel.Component).GetProperty("Events", flags).GetValue(port);
            Delegate handler = events[typeof(System.IO.Ports.SerialPort).GetField("data_received", flags).GetValue(port)];
            // A null entry means no handler is attached, which counts as zero.
            Assert.Equal(0, handler == null ? 0 : handler.GetInvocationList().Length);
            stream.Dispose();
        }
    }

    /// <summary>Tests that set INTHEHAND_DEVICES_FILE, which the stand-in reads on every look-up, share this collection.</summary>
    [Collection("InTheHand stand-in")]
    public class BluetoothStreamTests
    {
        /// <summary>
        /// Writes a one-line devices file and points INTHEHAND_DEVICES_FILE at it. The caller
        /// clears the variable and deletes the file in its finally block.
        /// </summary>
        private static string WriteDevices(string line)
        {
            string file = Path.Combine(Path.GetTempPath(), "bt-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, line + Environment.NewLine);
            Environment.SetEnvironmentVariable("INTHEHAND_DEVICES_FILE", file);
            return file;
        }

        [Fact]
        public void BluetoothStream_OnInTheHandStandIn_PairsWithPinConnectsSendsAndReceives()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            // The device line ends with the port of peer, which accepts the stream's connection,
            // and a pin entry.
            string file = WriteDevices("00112233AABB,PowerMeter,7936," + ((IPEndPoint)peer.LocalEndpoint).Port + ",pin=1234");
            TcpClient far = null;
            try
            {
                var device = new BluetoothClient().DiscoverDevicesInRange().Single();
                Assert.False(device.Authenticated);
                var stream = new BluetoothStream(device, 256);
                var got = new ByteInbox();
                var chunks = new Inbox<byte[]>();
                stream.MessageReceived += got.Add;
                stream.MessageReceived += chunks.Add;
                try
                {
                    // Connect must succeed before peer can accept, and Open then starts reading.
                    // The device was unauthenticated before; after Refresh it reports
                    // authenticated and connected, so Connect also paired it.
                    Assert.True(stream.Connect());
                    far = peer.AcceptTcpClient();
                    far.ReceiveTimeout = 5000;
                    Assert.True(stream.Open());
                    Assert.Equal("00112233AABB", stream.ConnectionString);
                    Assert.Equal(ConnectionType.Bluetooth, stream.ConnectionType);

                    stream.Send(Encoding.ASCII.GetBytes("REQ"));
                    Assert.Equal("REQ", Wait.ReadText(far.GetStream(), 3));
                    far.GetStream().Write(Encoding.ASCII.GetBytes("ACK"), 0, 3);
                    Assert.True(Wait.Until(() => got.Text == "ACK"));

                    device.Refresh();
                    Assert.True(device.Authenticated);
                    Assert.True(device.Connected);

                    // The device closing its side ends the stream, with no empty message.
                    far.Close();
                    Assert.True(Wait.Until(() => stream.IsDisposed));
                    Assert.DoesNotContain(chunks.Items, c => c.Length == 0);
                }
                finally
                {
                    stream.Dispose();
                }
                // The stream had already disposed itself when the device closed, and the extra
                // Dispose in finally leaves it disposed and closed.
                Assert.True(stream.IsDisposed);
                Assert.False(stream.IsOpen);
            }
            finally
            {
                if (far != null) { far.Close(); }
                peer.Stop();
                Environment.SetEnvironmentVariable("INTHEHAND_DEVICES_FILE", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void BluetoothStream_PairingRequestOfOtherDeviceClass_IsNotAnswered_ConnectFails()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            string file = WriteDevices("00112233AACC,Scope,7936," + ((IPEndPoint)peer.LocalEndpoint).Port);
            try
            {
                var device = new BluetoothClient().DiscoverDevicesInRange().Single();
                // This constructor also takes a list of device class values. With the list given
                // here, Connect returns false and the device stays unauthenticated.
                using (var stream = new BluetoothStream(device, new[] { 0x0200 }, 256))
                {
                    Assert.False(stream.Connect());
                    Assert.False(stream.IsConnected);
                    // Open on a stream that never connected throws InvalidOperationException
                    // rather than returning false.
                    Assert.Throws<InvalidOperationException>(() => stream.Open());
                }
                device.Refresh();
                Assert.False(device.Authenticated);
            }
            finally
            {
                peer.Stop();
                Environment.SetEnvironmentVariable("INTHEHAND_DEVICES_FILE", null);
                File.Delete(file);
            }
        }
    }
}
