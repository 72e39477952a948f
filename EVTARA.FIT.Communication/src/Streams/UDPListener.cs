/*
 * Receives UDP datagrams on a bound endpoint in a background thread and raises each as a
 * UDPMessage carrying the bytes and the sender's endpoint. The constructor binds the socket with
 * address reuse enabled. Start launches the receive loop once, and Dispose aborts the loop and
 * closes the socket.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
    public class UDPListener : IReceiveMessage<IUDPMessage>, IDisposable
    {
        public UDPListener(IPEndPoint listendingEndpoint)
        {
            _listeningEndpoint = listendingEndpoint;
            _udpClient = new UdpClient();
            // Address reuse with non-exclusive use lets other sockets bind the same endpoint; both
            // options are set before Bind.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udpClient.Client.ExclusiveAddressUse = false;
            _udpClient.Client.Bind(listendingEndpoint);
        }

        private UdpClient _udpClient;
        private IPEndPoint _listeningEndpoint;
        private Thread _listenLoopThread;

        public void Start()
        {

            // Only the first call starts a thread.
            if (IsRunning) { return; }
            IsRunning = true;
            _listenLoopThread = new Thread(ListenLoop);
            _listenLoopThread.IsBackground = true;
            _listenLoopThread.Start();
        }

        public bool IsRunning { get; private set; }

        public IPEndPoint ListeningEndpoint { get { return _listeningEndpoint; } }

        public event System.EventHandler<IUDPMessage> MessageReceived;


        private void ListenLoop()
        {
            try
            {

                while (true)
                {
                    // A fresh endpoint is created each time because Receive overwrites it with the
                    // sender's address.
                    IPEndPoint receivedFrom = new IPEndPoint(IPAddress.Any, 0);
                    var data = _udpClient.Receive(ref receivedFrom);
                    if (MessageReceived != null)
                    {
                        // The event is raised on the listener thread, so subscribers run there and
                        // delay the next Receive until they return.
                        MessageReceived(this, new UDPMessage(data, receivedFrom));
                    }
                }
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            catch (System.Threading.ThreadAbortException) { return; }
        }

        public void Dispose()
        {
            // The abort lands in ListenLoop, which catches it and returns. Closing the client
            // frees the port.
            if (_listenLoopThread != null) { _listenLoopThread.Abort(); }
            _udpClient.Close();
        }
    }

    /// <summary>
    /// Immutable pair of datagram bytes and remote endpoint.
    /// </summary>
    public class UDPMessage : IUDPMessage
    {
        public UDPMessage(byte[] payload, IPEndPoint endpoint)
        {
            Payload = payload;
            Endpoint = endpoint;
        }
        public byte[] Payload { get; private set; }

        public IPEndPoint Endpoint { get; private set; }
    }
}
