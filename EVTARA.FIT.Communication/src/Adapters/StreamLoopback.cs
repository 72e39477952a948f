using System.Linq;

using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Loops back data between two ISendReceive objects. This loopback is bidirectional in that it can be
    /// used in your app naturally. Data sent through ISendReceive objects in this class Loop back from right to
    /// left and vice versa.</summary>
    /// <remarks>
    /// <para>
    /// If you want a one way "loopback" where you send to the left and data comes in on the right (and you don't
    /// want data to propagate to the right) then use the StreamController object, it's got the send/receive rigging.
    /// </para>
    /// </remarks>
    public class StreamLoopback<TMessage>
    {
        /// <summary>
        /// Concrete controllers are kept so this class can raise their receive events; callers only
        /// see them as IMessageStream.
        /// </summary>
        private StreamController<TMessage> _left;
        private StreamController<TMessage> _right;

        /// <summary>Initializes a new instance of StreamLoopback.</summary>
        public StreamLoopback()
            : this(null, ConnectionType.None)
        { }

        public StreamLoopback(string cxnString, ConnectionType cxnType)
        {
            _left = new StreamController<TMessage>();
            _right = new StreamController<TMessage>();

            // Both ends share one connection string and type.
            _left.ConnectionString = _right.ConnectionString = cxnString;
            _left.ConnectionType = _right.ConnectionType = cxnType;

            // Opened at construction, so the ends are ready as soon as the constructor returns.
            _left.Open();
            _right.Open();

            _left.MessageSent += left_MessageSent;
            _right.MessageSent += right_MessageSent;
        }

        #region Properties

        public IMessageStream<TMessage> Left { get { return _left; } }
        public IMessageStream<TMessage> Right { get { return _right; } }

        #endregion


        #region Event Handlers

        private void left_MessageSent(object sender, TMessage e)
        {
            // Sending on the left is delivered as received on the right, synchronously on the
            // sender's thread.
            _right.RaiseMessageReceived(e);
        }

        private void right_MessageSent(object sender, TMessage e)
        {
            _left.RaiseMessageReceived(e);
        }

        #endregion
    }
}
