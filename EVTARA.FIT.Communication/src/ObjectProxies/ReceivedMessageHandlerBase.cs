/*
 * Base for members that react to messages of one header and send messages under it.
 * OnMessageReceived gives every message to FirstChanceHandler. For matching headers it then stores
 * the payload in _returnedValue and calls LastChanceHandler. Send and SendAndReceive wrap an
 * argument in a message with the same header and pass it through the shared synchronizer.
 */
using System.Threading;

namespace EVTARA.FIT.Communication.ObjectProxies
{
    public abstract class ReceivedMessageHandlerBase : IReceivedMessageHandler
    {
        protected string _messageType;

        protected object _returnedValue;

        protected ISendMessage<InterfaceMessage> _msgSender;

        protected IMessageSynchronizer<InterfaceMessage, string, object> _synchronizer;

        protected ManualResetEvent _responseWaitHandle;

        protected WaitHandle _cancelWaitHandle;

        protected ReceivedMessageHandlerBase(string msgType, IMessageSynchronizer<InterfaceMessage, string, object> synchronizer)
        {
            _messageType = msgType;
            _synchronizer = synchronizer;
        }

        public string MessageHeader { get { return _messageType; } }

        public virtual void OnMessageReceived(InterfaceMessage msg)
        {
            // The message is passed by ref, so an override can replace it before the header check
            // below.
            FirstChanceHandler(ref msg);

            //Only handle messages that are intended for this particular handler.
            if (_messageType != msg.Header) { return; }

            _returnedValue = msg.Payload;
            LastChanceHandler(msg);
        }

        /// <summary>
        /// First chance handler called for every InterfaceMessage payload.
        /// </summary>
        protected virtual void FirstChanceHandler(ref InterfaceMessage msg) { }

        /// <summary>
        /// The last handler if the message is of the type for this handler.
        /// </summary>
        protected virtual void LastChanceHandler(InterfaceMessage msg) { }

        protected void Send(object arg)
        {
            _synchronizer.Send(new InterfaceMessage(_messageType, arg));    
        }

        protected bool SendAndReceive(object arg, out object returnValue, int timeout = -1)
        {
            var msg = new InterfaceMessage(_messageType, arg);
            var  response = _synchronizer.SendAndReceive(msg, true, timeout);
            // The reply object is not read; returnValue is the payload last stored by
            // OnMessageReceived when the wait ends. Returns true unless the wait timed out.
            returnValue = _returnedValue;
            return !response.TimedOut;
        }
    }
}
