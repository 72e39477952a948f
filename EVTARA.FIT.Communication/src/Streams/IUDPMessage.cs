using System.Net;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// A datagram and the endpoint it goes to or came from.
    /// </summary>
    public interface IUDPMessage
    {
        byte[] Payload { get; }
        IPEndPoint Endpoint { get; }
    }
}
