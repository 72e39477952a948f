/*
 * TCP client variant of the wrapper. Start connects synchronously to the configured address and
 * port, copies the buffer sizes onto the socket, wraps its network stream and opens reading. A
 * zero-length read or any read or write exception disposes it, closing the socket before the base
 * closes the stream.
 */
using System;
using System.Net.Sockets;
using System.Net;
namespace EVTARA.FIT.Communication.Streams
{
    public class TCPClientStream : SystemIOStreamWrapper
    {
        private TcpClient _tcpClient;
        private string _ipAddress;
        private int _port;

        public TCPClientStream(string ipAddress, int port)
        {
            _ipAddress = ipAddress;
            // An empty or whitespace address falls back to the loopback address.
            if (string.IsNullOrWhiteSpace(_ipAddress)) { _ipAddress = "127.0.0.1"; }
            _port = port;
            ConnectionString = _ipAddress + ":" + _port.ToString();
            ConnectionType = Communication.ConnectionType.TCP;

        }

        public string IPAddress { get { return _ipAddress; } }
        public int Port { get { return _port; } }
        public void Start()
        {
            // A client that is still reading is left as it is.
            if (IsReading) { return; }
            _tcpClient = new TcpClient();
            
            // IPAddress.Parse accepts only literal addresses, so a host name throws
            // FormatException here.
            _tcpClient.Connect(System.Net.IPAddress.Parse(_ipAddress), _port);
            _tcpClient.ReceiveBufferSize = ReceiveBufferSize;
            _tcpClient.SendBufferSize = SendBufferSize;
            _stream = _tcpClient.GetStream();
            Open();
        }


        /// <summary>
        /// True from Open until Dispose.
        /// </summary>
        public bool IsRunning { get { return IsOpen; } }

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
            Dispose();
        }

        protected override void OnReadException(Exception ex)
        {
            Dispose();
        }

        public override void Dispose()
        {
            if (_tcpClient != null) { try { _tcpClient.Close(); } catch { } _tcpClient = null; }
            base.Dispose();
        }
    }
}
