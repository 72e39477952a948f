/*
 * Typed wrappers over the base synchronizer that build or await an InterfaceMessage by header.
 * They hand back its payload cast to T together with the timeout flag.
 */
namespace EVTARA.FIT.Communication.ObjectProxies
{
    public class InterfaceMessageSynchronizer : MessageSynchronizer<InterfaceMessage, string, object>
    {
        public InterfaceMessageSynchronizer(ISendMessage<InterfaceMessage> sender, IReceiveMessage<InterfaceMessage> receiver) : base(sender, receiver) { }
        public InterfaceMessageSynchronizer(IMessageStream<InterfaceMessage> stream) : base(stream) { }

        public IReceivedMessage<T> SendAndReceive<T>(string header, object payload, int timeout = -1)
        {
            var received = SendAndReceive(new InterfaceMessage(header, payload), true, timeout);
            T payloadValue = default(T);
            // No reply or a null payload yields default(T); a payload of another type throws
            // InvalidCastException at the cast.
            if (received.Message != null && received.Message.Payload != null)
            {
                payloadValue = (T)received.Message.Payload;
            }
            return new ReceivedMessage<T>(payloadValue, received.TimedOut);
        }

        public IReceivedMessage<T> Receive<T>(string header, int timeout = -1)
        {
            // Applies the same unwrapping as SendAndReceive<T> to the result of the base Receive
            // for this header.
            var received = Receive(header, true, timeout);
            T payloadValue = default(T);
            if (received.Message != null && received.Message.Payload != null)
            {
                payloadValue = (T)received.Message.Payload;
            }
            return new ReceivedMessage<T>(payloadValue, received.TimedOut);
        }
    }
}
