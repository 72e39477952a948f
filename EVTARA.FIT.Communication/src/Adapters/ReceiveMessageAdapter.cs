using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides a view of a stream class that exposes a receive interface of type TOuter.</summary>
    /// <typeparam name="TOuter">The types of messages that 'this' instance will output.</typeparam>
    /// <typeparam name="TInner">The type of messages that 'this' instance will input.</typeparam>
    /// <remarks>
    /// <para>
    /// This adapter class provides an IReceiveMessage view onto an IReceiveMessage. The interface is defined by the data type of the
    /// inner and outer classes. Messages of type TInner received from the inner stream are converted in OnInnerMessageReceived()
    /// and raised as messages of type TOuter.
    /// </para>
    /// <para>
    /// Send and receive type adapters can be combined through the use of another class called StreamAdapter which is effectively a tie-in of
    /// the ISendMessage/IReceiveMessage interfaces.
    /// </para>
    /// </remarks>
    public abstract class ReceiveMessageAdapter<TOuter, TInner> : IReceiveMessage<TOuter>, IDetachable, IDisposable
    {
        /// <summary>
        /// Only the receive side is held; this class has no send path.
        /// </summary>
        private IReceiveMessage<TInner> _innerStream;

        /// <summary>Provides functionality that handles stream type conversion (and raising of the outer class's events).</summary>
        /// <param name="msg">The message received from the inner stream.</param>
        protected abstract void OnInnerMessageReceived(TInner msg);

        #region Inner/Outer Event Handlers

        private void stream_MessageReceived(object sender, TInner e)
        {
            // Subscribed in AdaptProtected; called on whatever thread the inner stream raises its
            // event.
            OnInnerMessageReceived(e);
        }

        /// <summary>Performs the MessageReceived event.</summary>
        /// <param name="msg">The message being received.</param>
        protected void RaiseOuterMessageReceived(TOuter msg)
        {
            if (MessageReceived != null)
            {
                // Each handler is invoked in turn; an exception from one stops the rest from
                // running.
                foreach (var handler in MessageReceived.GetInvocationList())
                {
                    ((EventHandler<TOuter>)handler).Invoke(this, msg);
                }
            }
        }

        #endregion


        #region Inner Stream Management

        /// <summary>Assigns a new inner stream to wrap.</summary>
        /// <param name="innerStream">The new stream. Can be null.</param>
        protected virtual void AdaptProtected(IReceiveMessage<TInner> innerStream)
        {
            // Reassigning the same stream does nothing, so the handler is never subscribed twice.
            if (_innerStream != innerStream)
            {
                // Non-recursive: the old inner stream is unhooked but its own chain is left
                // attached.
                Detach(false);
                _innerStream = innerStream;
                if (_innerStream != null)
                {
                    _innerStream.MessageReceived += stream_MessageReceived;
                }
            }
        }

        /// <summary>Detaches our handlers from the inner stream. Can override to perform additional tasks. Called by Dispose.</summary>
        /// <param name="recursive">If true, recursively calls Detach() on the inner stream (true; default). Pass false to just
        /// remove our handlers from its event lists.</param>
        public virtual void Detach(bool recursive = true)
        {
            if (_innerStream != null)
            {
                IDetachable detachable = _innerStream as IDetachable;
                // Our handler is removed before the reference is cleared, so no further messages
                // reach this adapter.
                _innerStream.MessageReceived -= stream_MessageReceived;
                _innerStream = null;

                if (detachable != null && recursive)
                {
                    detachable.Detach(true);
                }
            }
        }

        #endregion


        #region IReceiveMessage<TOuter> Members

        public IReceiveMessage<TInner> InnerStream
        {
            get { return _innerStream; }
        }

        public event EventHandler<TOuter> MessageReceived;

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // Captured before Detach, which nulls the field.
            IDisposable disposable = _innerStream as IDisposable;
            // Recursive detach runs before Dispose, so the inner chain is unhooked and then the
            // inner stream is disposed; OnDispose runs last.
            Detach(true);
            if (disposable != null) { disposable.Dispose(); }
            OnDispose();
        }

        /// <summary>Can override to provide additional disposal capabilities in a controlled manner.</summary>
        protected virtual void OnDispose() { }

        #endregion
    }
}
