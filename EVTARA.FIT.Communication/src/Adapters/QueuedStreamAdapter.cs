using System;
using System.Linq;

using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Uses a thread safe queue to transmit and/or receive messages on independent threads.</summary>
    /// <typeparam name="TMessage">The type of objects/messages that 'this' instance handles.</typeparam>
    /// <remarks>
    /// This Adapter class is flexibly configured to handle various queue modes. It can queue outgoing data on a separate thread, queue incoming
    /// data on a separate thread, or handle data on the same thread as is. Currently, QueueSentMessages and QueueReceivedMessages are initialized
    /// to true, but can be configured before launching 'this' instance.
    /// </remarks>
    public class QueuedStreamAdapter<TMessage> : StreamAdapter<TMessage, TMessage>
    {
        /// <summary>
        /// Neither queue's thread runs until the first message that needs it arrives.
        /// </summary>
        private ThreadProcQueue<TMessage> _sendQueue;
        private ThreadProcQueue<TMessage> _receivedQueue;

        /// <summary>Exception event for send queue errors (forward of the corresponding ThreadProcQueue event).</summary>
        public event EventHandler<ExceptionEventArgs> SendQueueException
        {
            // Forwards straight to the queue; the constructor always creates the queues, so these
            // are never null here.
            add { _sendQueue.ExceptionThrown += value; }
            remove { _sendQueue.ExceptionThrown -= value; }
        }

        /// <summary>Exception event for received data queue errors (forward of the corresponding ThreadProcQueue event).</summary>
        public event EventHandler<ExceptionEventArgs> ReceiveQueueException
        {
            add { _receivedQueue.ExceptionThrown += value; }
            remove { _receivedQueue.ExceptionThrown -= value; }
        }

        /// <summary>Initializes a new instance of QueuedStreamAdapter.</summary>
        /// <param name="innerStream">The stream to wrap.</param>
        public QueuedStreamAdapter(IMessageStream<TMessage> innerStream)
            : this()
        {
            this.AdaptProtected(innerStream);
        }

        /// <summary>Initializes a new instance of QueuedStreamAdapter.</summary>
        public QueuedStreamAdapter()
        {
            // Created with the last argument false and started lazily on first use in Send and
            // OnInnerMessageReceived.
            _sendQueue = new ThreadProcQueue<TMessage>(SendProc, null, false);
            _receivedQueue = new ThreadProcQueue<TMessage>(ReceiveProc, null, false);
            // Both defaults are true; the flags are read on every call, so changing them later
            // affects only later messages.
            QueueSentMessages = true;
            QueueReceivedMessages = true;
        }

        #region Internal Event Handlers

        /// <summary>Handles pulling data from our send queue and calling InnerStream.Send() for us.</summary>
        private void SendProc(TMessage msg)
        {
            // The inner stream may be detached while messages are still queued; those messages are
            // dropped.
            if (InnerStream == null) { return; }

            InnerStream.Send(msg);
        }

        /// <summary>Handles calling the proper type of message receive method based on received type.</summary>
        private void ReceiveProc(TMessage msg)
        {
            RaiseOuterMessageReceived(msg);
        }

        #endregion


        #region Inner/Outer Event Handlers

        protected override void OnInnerMessageReceived(TMessage msg)
        {
            // When queued, handlers run on the queue's thread instead of the inner stream's
            // receive thread.
            if (QueueReceivedMessages)
            {
                // The Started check and Start are not under a lock, so two threads arriving at
                // once can both see the queue as not started.
                if (!_receivedQueue.Started)
                {
                    _receivedQueue.Start();
                }
                _receivedQueue.Enqueue(msg);
            }
            else
            {
                RaiseOuterMessageReceived(msg);
            }
        }

        public override void Send(TMessage msg)
        {
            // Null inner stream is checked at call time; queued sends can still reach a null
            // stream later, which SendProc skips.
            if (InnerStream == null) { throw new InvalidOperationException("Cannot send message because InnerStream is null"); }

            // pass to queue first if we're doing that...
            if (QueueSentMessages)
            {
                if (!_sendQueue.Started)
                {
                    _sendQueue.Start();
                }
                _sendQueue.Enqueue(msg);
            }
            else
            {
                InnerStream.Send(msg);
            }
        }

        #endregion


        #region Configuration Properties

        /// <summary>Determines whether or not sends should be performed on an auto thread queue. True, the default value, means when
        /// the Send function is called, data will be queued until it can be sent. False means Send calls go directly to the
        /// inner stream's send operation.</summary>
        public bool QueueSentMessages { get; set; }

        /// <summary>Determines whether or not received data should be queued up for processing later on a separate thread. True, the
        /// default value, means received data will be queued until RaiseOuterMessageReceived() can be called in a separate context
        /// from the inner stream's MessageReceived event.</summary>
        public bool QueueReceivedMessages { get; set; }

        #endregion


        #region Public Operations

        /// <summary>
        /// Returns the result of the queue's WaitForQueueEmpty for the given timeout.
        /// </summary>
        public bool WaitForSendQueueEmpty(int timeout)
        {
            return _sendQueue.WaitForQueueEmpty(timeout);
        }

        public bool WaitForReceiveQueueEmpty(int timeout)
        {
            return _receivedQueue.WaitForQueueEmpty(timeout);
        }

        #endregion


        #region IDisposable Members

        protected override void OnDispose()
        {
            // The base disposes the inner stream before the queues are terminated.
            base.OnDispose();
            _sendQueue.Terminate();
            _receivedQueue.Terminate();
        }

        #endregion
    }
}
