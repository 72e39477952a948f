/*
 * Sends datagrams from one UdpClient. A message goes to its own endpoint, while raw bytes go to
 * DefaultEndpoint as it stands at the call.
 */
using System.Net.Sockets;
using System.Net;

namespace EVTARA.FIT.Communication.Streams
{
    public class UDPSender : ISendMessage<IUDPMessage>
    {
        UdpClient _udpClient;
        public UDPSender()
        {
            _udpClient = new UdpClient();
        }

        public System.Net.IPEndPoint DefaultEndpoint { get; set; }

        public void Send(IUDPMessage msg)
        {
            _udpClient.Send(msg.Payload, msg.Payload.Length, msg.Endpoint);
        }
        public void Send(byte[] payload)
        {
            _udpClient.Send(payload, payload.Length, DefaultEndpoint);
        }
    
    
    }
}
