/*
 * Helpers shared by the communication and device tests: polling with a timeout, finding free
 * loopback ports, reading an exact byte count, thread-safe collectors for raised messages, a
 * connected pair of TCP sockets, and an IObjectInterface built over one end of a StreamLoopback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.ObjectProxies;

namespace EVTARAFIT.Tests.Communication
{
    internal static class Wait
    {
        /// <summary>Polls until the condition holds, up to the given time.</summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 5000)
        {
            var sw = Stopwatch.StartNew();
            // The condition is checked every 10 ms and true is returned as soon as it holds, so a
            // condition already true returns at once. False comes only after a failed check made
            // past timeoutMs.
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > timeoutMs) { return false; }
                Thread.Sleep(10);
            }
            return true;
        }

        public static int FreeTcpPort()
        {
            // Binding to port 0 lets the OS choose a free port, which is read and then released;
            // it is only known to be free at that moment.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static int FreeUdpPort()
        {
            using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)u.Client.LocalEndPoint).Port;
            }
        }

        public static string ReadText(Stream s, int count)
        {
            var buf = new byte[count];
            int got = 0;
            // Reads until count bytes are in or Read returns 0 at end of stream. If the stream
            // ends early, the returned ASCII string is shorter than count.
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n == 0) { break; }
                got += n;
            }
            return Encoding.ASCII.GetString(buf, 0, got);
        }
    }

    /// <summary>Collects messages raised on any thread.</summary>
    internal class Inbox<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly List<int> _threads = new List<int>();

        public void Add(object sender, T msg)
        {
            // Both lists share the one lock on _items, so each message and the id of the thread
            // that raised it stay at the same index.
            lock (_items) { _items.Add(msg); _threads.Add(Thread.CurrentThread.ManagedThreadId); }
        }

        /// <summary>
        /// Returns copies, so callers can enumerate while more messages arrive on other threads.
        /// </summary>
        public T[] Items { get { lock (_items) { return _items.ToArray(); } } }
        public int[] Threads { get { lock (_items) { return _threads.ToArray(); } } }
        /// <summary>
        /// True once at least n messages have arrived, polling for up to the default 5000 ms.
        /// </summary>
        public bool WaitCount(int n) { return Wait.Until(() => Items.Length >= n); }
    }

    /// <summary>Joins the byte chunks raised on any thread.</summary>
    internal class ByteInbox
    {
        private readonly MemoryStream _bytes = new MemoryStream();

        public void Add(object sender, byte[] msg)
        {
            // Chunks are appended in arrival order under the lock, so Text returns them joined and
            // decoded as ASCII.
            lock (_bytes) { _bytes.Write(msg, 0, msg.Length); }
        }

        public string Text { get { lock (_bytes) { return Encoding.ASCII.GetString(_bytes.ToArray()); } } }
    }

    /// <summary>Two connected loopback TCP sockets.</summary>
    internal sealed class SocketPair : IDisposable
    {
        public SocketPair()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Client = new TcpClient();
            Client.Connect(IPAddress.Loopback, ((IPEndPoint)l.LocalEndpoint).Port);
            Server = l.AcceptTcpClient();
            // The listener is only needed for this one accept and is stopped right after.
            l.Stop();
            // A blocking read on either socket fails after 5000 ms instead of hanging the test.
            Client.ReceiveTimeout = Server.ReceiveTimeout = 5000;
        }

        public TcpClient Client { get; private set; }
        public TcpClient Server { get; private set; }

        public void Dispose()
        {
            Client.Close();
            Server.Close();
        }
    }

    /// <summary>The interface an ObjectHost is served over, made from one end of a loopback.</summary>
    internal class LoopbackObjectInterface : StreamAdapter<InterfaceMessage, InterfaceMessage>, IObjectInterface
    {
        public LoopbackObjectInterface(IMessageStream<InterfaceMessage> inner)
        {
            // Adapts the given inner stream. OnInnerMessageReceived passes each message outward
            // unchanged and Send forwards straight to InnerStream, so neither direction converts
            // anything.
            AdaptProtected(inner);
        }

        protected override void OnInnerMessageReceived(InterfaceMessage msg)
        {
            RaiseOuterMessageReceived(msg);
        }

        public override void Send(InterfaceMessage msg)
        {
            InnerStream.Send(msg);
        }
    }
}
