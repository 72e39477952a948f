using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides a view of a stream class that exposes a send interface of type TOuter.</summary>
    /// <typeparam name="TOuter">The types of messages that 'this' instance will output.</typeparam>
    /// <typeparam name="TInner">The type of messages that 'this' instance will input.</typeparam>
    /// <remarks>
    /// <para>
    /// This adapter class provides an ISendMessage view onto an ISendMessage. The interface is defined by the data type of the
    /// inner and outer classes. Messages of type TOuter passed to Send() are redirected to the inner stream as messages of
    /// type TInner.
    /// </para>
    /// <para>
    /// Send and receive type adapters can be combined through the use of another class called StreamAdapter which is effectively a tie-in of
    /// the ISendMessage/IReceiveMessage interfaces.
    /// </para>
    /// </remarks>
    public abstract class SendMessageAdapter<TOuter, TInner> : ISendMessage<TOuter>, IDetachable, IDisposable
    {
        /// <summary>
        /// Send-only view; there is no event subscription to undo, so detaching only drops the
        /// reference.
        /// </summary>
        private ISendMessage<TInner> _innerStream;

        public abstract void Send(TOuter msg);

        #region Inner Stream Management

        /// <summary>Assigns a new inner stream to wrap.</summary>
        /// <param name="innerStream">The new stream. Can be null.</param>
        protected virtual void AdaptProtected(ISendMessage<TInner> innerStream)
        {
            // Same instance: no-op; otherwise the old stream is released without recursion.
            if (_innerStream != innerStream)
            {
                Detach(false);
                _innerStream = innerStream;
            }
        }

        /// <summary>Detaches from the inner stream. Can override to perform additional tasks. Called by Dispose.</summary>
        /// <param name="recursive">If true, recursively calls Detach() on the inner stream (true; default). Pass false to just
        /// release the inner stream.</param>
        public virtual void Detach(bool recursive = true)
        {
            if (_innerStream != null)
            {
                IDetachable detachable = _innerStream as IDetachable;
                // Cleared before recursing, so re-entrant calls back into this adapter see no
                // inner stream.
                _innerStream = null;

                if (detachable != null && recursive)
                {
                    detachable.Detach(true);
                }
            }
        }

        #endregion


        #region ISendMessage<TInner, TOuter> Members

        public ISendMessage<TInner> InnerStream
        {
            get { return _innerStream; }
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            // Kept because Detach is about to null the field.
            IDisposable disposable = _innerStream as IDisposable;
            Detach(true);
            if (disposable != null) { disposable.Dispose(); }
            OnDispose();
        }

        /// <summary>Can override to provide additional disposal capabilities in a controlled manner.</summary>
        protected virtual void OnDispose() { }

        #endregion
    }
}
