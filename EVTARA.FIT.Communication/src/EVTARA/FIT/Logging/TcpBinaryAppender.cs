/*
 * A log4net appender that serializes each logging event with BinaryFormatter and sends it as one
 * byte array through a TCPClientStream. ActivateOptions replaces any earlier client with one built
 * from RemoteAddress and RemotePort and connects it on a thread-pool thread, waiting up to 500 ms.
 * Append drops events until that connection succeeds and again after the client reports Disposed.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace EVTARA.FIT.Logging
{
	using log4net.Appender;
    using log4net.Core;
    using EVTARA.FIT.Communication.Streams;
    using log4net.Util;
    using System.Threading;

    public class TcpBinaryAppender : AppenderSkeleton
    {
        private BinaryFormatter _serializer;
        public string RemoteAddress { get; set; }
        public string RemotePort { get; set; }
        private TCPClientStream _tcpClient;
        /// <summary>
        /// Set by BackgroundConnect and cleared by the Disposed handler or by reactivation. Events
        /// are discarded while it is false.
        /// </summary>
        bool _isConnected = false;

        protected override void Append(log4net.Core.LoggingEvent loggingEvent)
        {
            if (!_isConnected)
            {
                return;
            }

            // Fixing copies the message, thread name, location, exception and properties into the
            // event, so they are serialized along with it.
            loggingEvent.Fix = _MyFix;

            MemoryStream memory = new MemoryStream();
            _serializer.Serialize(memory, loggingEvent);

            byte[] data = memory.ToArray();
            _tcpClient.Send(data);
        }

        private void BackgroundConnect()
        {
            try
            {
                // The handler is attached before Start, so a dispose during or after connecting
                // still clears the flag.
                _tcpClient.Disposed += new EventHandler(tcpClient_Disposed);
                _tcpClient.Start();
                // This is reached only if Start returns normally. On failure the error goes to
                // log4net's internal log and the appender stays silent until ActivateOptions runs
                // again.
                _isConnected = true;

                if (_connectWait != null)
                {
                    // Setting the event releases the wait in ActivateOptions early.
                    _connectWait.Set();
                }
            }
            catch (Exception ex)
            {
                LogLog.Error(typeof(TcpBinaryAppender), "Error connecting to tcp server", ex);
            }
        }

        void tcpClient_Disposed(object sender, EventArgs e)
        {
            _isConnected = false;
        }

        private ManualResetEvent _connectWait;

        public override void ActivateOptions()
        {
            base.ActivateOptions();
            _serializer = new BinaryFormatter();

            if (_tcpClient != null)
            {
                // The handler is removed before disposing so the old client's Disposed event does
                // not clear the flag for the new one; it is cleared here until the new one connects.
                _tcpClient.Disposed -= new EventHandler(tcpClient_Disposed);
                _tcpClient.Dispose();
                _isConnected = false;
            }

            // A null or non-numeric RemotePort throws here, before any client is created.
            int port = int.Parse(RemotePort);
            _tcpClient = new TCPClientStream(RemoteAddress, port);

            _connectWait = new ManualResetEvent(false);
            ThreadPool.QueueUserWorkItem(_ => { BackgroundConnect(); });

            // If connecting takes longer than 500 ms, activation returns anyway and events logged
            // before the connection completes are dropped.
            _connectWait.WaitOne(500);
        }

        private static FixFlags _MyFix = FixFlags.Message |
            FixFlags.ThreadName | FixFlags.LocationInfo |
            FixFlags.Exception | FixFlags.Properties;
    }
}
