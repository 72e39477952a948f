/*
 * Server variant of the wrapper that listens on one address and port and serves a single accepted
 * client. Start begins listening and queues the accept on a thread-pool thread. Connect then opens
 * the client's network stream for reading and raises Connected. Read and write exceptions are
 * first offered to ReadExceptionThrown and WriteExceptionThrown, and they dispose the server
 * unless a subscriber marks them handled. Dispose stops the listener, which also ends a pending
 * accept.
 */
using EVTARA.FIT.DotNetCommons;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
    public class TCPServerStream : SystemIOStreamWrapper
    {
        private TcpClient _tcpClient;
        private TcpListener _tcpListener;
        private string _ipAddress;
        private int _port;

        public event EventHandler<ExceptionEventArgs> ReadExceptionThrown;
        public event EventHandler<ExceptionEventArgs> WriteExceptionThrown;

        public TCPServerStream(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            if (string.IsNullOrWhiteSpace(_ipAddress)) { _ipAddress = "127.0.0.1"; }
            _port = port;
            ConnectionString = _ipAddress + ":" + _port.ToString();
            ConnectionType = Communication.ConnectionType.TCP;
        }

        public string IPAddress { get { return _ipAddress; } }
        public int Port { get { return _port; } }

        

        public bool IsStarted { get; private set; }

        public bool Start()
        {
            // Repeated calls while started return true without creating another listener.
            if (IsStarted) { return true; }
            try
            {
                _tcpListener = new TcpListener(System.Net.IPAddress.Parse(_ipAddress), _port);
                _tcpListener.Start();
                IsStarted = true;

                //Start the connection in another thread
                ThreadPool.QueueUserWorkItem((o) => { Connect(); });
            }
            catch (SocketException sockEx)
            {
                var ExceptionCode = sockEx.SocketErrorCode;
                // An address that is already in use or not available makes Start return false; any
                // other socket error propagates.
                if (ExceptionCode != SocketError.AddressAlreadyInUse &&
                ExceptionCode != SocketError.AddressNotAvailable)
                {
                    throw;
                }
            }

            // True here means listening has begun, not that a client has connected; Connected
            // reports that later.
            return IsStarted;
        }

        protected void Connect()
        {
            try
            {
                // Blocks on a thread-pool thread until a client connects. Only one client is ever
                // accepted. A server disposed before this runs has no listener left.
                TcpListener listener = _tcpListener;
                // Reading the field once into listener means a concurrent Dispose, which nulls the
                // field, cannot change it between the check and the accept.
                if (listener == null) { return; }
                _tcpClient = listener.AcceptTcpClient();
                _tcpClient.ReceiveBufferSize = ReceiveBufferSize;
                _tcpClient.SendBufferSize = SendBufferSize;

                _stream = _tcpClient.GetStream();
                IsConnected = true;
                // Buffer sizes and the stream are set before Open, because Open starts reading
                // from _stream at once.
                Open();

                // Connected is raised on the thread-pool thread that accepted the client.
                if (Connected != null) { Connected(this, EventArgs.Empty); }
            }
            catch (SocketException sockEx)
            {
                var ExceptionCode = sockEx.SocketErrorCode;
                // Stopping the listener during a blocking accept surfaces as one of these codes,
                // which ends Connect quietly.
                if (ExceptionCode == SocketError.Interrupted ||
                ExceptionCode == SocketError.InvalidArgument)
                {
                    //Listener stopped
                    return;
                }
                else
                {
                    throw;
                }
            }
            catch (InvalidOperationException)
            {
                //Listener stopped or disposed before the accept began
                return;
            }
        }

        public bool IsConnected { get; private set; }
        public event EventHandler Connected;

        protected override byte[] PreprocessBytesRead(byte[] data)
        {
            if (data.Length == 0)
            {
                //Interpret 0 bytes read as indication that connectoin has closed
                Dispose();
                return null;
            }
            else
            {
                return data;
            }
        }

        protected override void OnWriteException(Exception ex)
        {
            if (WriteExceptionThrown != null)
            {
                var args = new ExceptionEventArgs(ex, this);
                WriteExceptionThrown(this, args);
                if (args.Handled) { return; }
            }
            Dispose();
        }

        protected override void OnReadException(Exception ex)
        {
            if (ReadExceptionThrown != null)
            {
                var args = new ExceptionEventArgs(ex, this);
                ReadExceptionThrown(this, args);
                // A handled read exception leaves the wrapper undisposed, but the read loop or
                // callback chain that threw has already ended.
                if(args.Handled){return;}
            }
            Dispose();
        }

        public override void Dispose()
        {
            // The listener and client are shut down before base.Dispose, which repeats StopReading
            // and then closes the stream and raises Disposed.
            StopReading();
            if (_tcpListener != null) { try { _tcpListener.Stop(); } catch { } _tcpListener = null; }
            if (_tcpClient != null) { try { _tcpClient.Close(); } catch { } _tcpClient = null; }
            IsConnected = false;
            base.Dispose();
        }
    }
}
