using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication.Adapters
{
    /// <summary>Provides a view of a stream class that exposes a send and receive interface of type TOuter. This is 
    /// effectively a tie-in of the ISendMessage/IReceiveMessage interface through ReceiveMessageAdapter and
    /// SendMessageAdapter, respectively.</summary>
    /// <typeparam name="TOuter">The types of messages that 'this' instance will output.</typeparam>
    /// <typeparam name="TInner">The type of messages that 'this' instance will input.</typeparam>
    /// <remarks>
    /// <para>
    /// This adapter class provides an IMessageStream view onto an IMessageStream. The interface is defined by the data type of the
    /// inner and outer classes. For example, you could wrap a byte array stream with a StreamAdapter of string over byte array.
    /// Then all calls of type TOuter would be redirected to the inner stream with appropriate transformations for the configured
    /// type (e.g. string).
    /// </para>
    /// </remarks>
    public abstract class StreamAdapter<TOuter, TInner> : IMessageStream<TOuter>, IDetachable
    {
        /// <summary>
        /// Set by AdaptProtected and cleared by Detach; most members treat null as "closed/none".
        /// </summary>
        private IMessageStream<TInner> _innerStream;
        /// <summary>
        /// Makes the IsDisposed check-and-set atomic so only one caller runs the disposal.
        /// </summary>
        private object _disposeLock = new object();

        public virtual IDictionary<string, object> Properties
        {
            // Throws if no inner stream is attached, unlike ConnectionString and IsOpen, which
            // return defaults.
            get { return _innerStream.Properties; }
        }

        #region Inner/Outer Event Handlers

        /// <summary>Must be overridden to supply a message received event for this type of stream.</summary>
        /// <param name="msg">Inner message being received.</param>
        protected abstract void OnInnerMessageReceived(TInner msg);

        /// <summary>Exposes the type of send operation supported by TOuter.</summary>
        public abstract void Send(TOuter msg);

        private void stream_MessageReceived(object sender, TInner e)
        {
            OnInnerMessageReceived(e);
        }

        /// <summary>Performs the MessageReceived event.</summary>
        /// <param name="msg">The message being received.</param>
        protected void RaiseOuterMessageReceived(TOuter msg)
        {
            if (MessageReceived != null)
            {
                // Handlers run synchronously on the caller's thread, in subscription order.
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
        protected virtual void AdaptProtected(IMessageStream<TInner> innerStream)
        {
            if (_innerStream != innerStream)
            {
                // Like the receive- and send-only adapters, this only removes our handler from the
                // previous stream, which others may still use.
                Detach(false);
                _innerStream = innerStream;

                if (_innerStream != null)
                {
                    // Subscribing after the assignment means OnInnerMessageReceived always sees
                    // the new InnerStream.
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
                // Our handler is removed before recursing, so a Detach that ends up calling back
                // here finds the field already null.
                _innerStream.MessageReceived -= stream_MessageReceived;
                _innerStream = null;

                if (detachable != null && recursive)
                {
                    detachable.Detach(true);
                }
            }
        }

        #endregion


        #region QSMI Members

        public IMessageStream<TInner> InnerStream
        {
            get { return _innerStream; }
        }

        public virtual string ConnectionString
        {
            get { return _innerStream != null ? _innerStream.ConnectionString : null; }
        }

        public virtual ConnectionType ConnectionType
        {
            get { return _innerStream != null ? _innerStream.ConnectionType : ConnectionType.None; }
        }

        public bool IsDisposed { get; private set; }

        public event EventHandler Disposed;

        public virtual bool Open()
        {
            // Without an inner stream, Open reports failure rather than throwing.
            return _innerStream == null ? false : _innerStream.Open();
        }

        public virtual bool IsOpen
        {
            get { return _innerStream == null ? false : _innerStream.IsOpen; }
        }

        #endregion


        #region IReceiveMessage<TOuter> Members

        public event EventHandler<TOuter> MessageReceived;

        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            lock (_disposeLock)
            {
                // A second Dispose returns here; the flag is set before any cleanup runs, so
                // re-entrant calls also return.
                if (this.IsDisposed) { return; }
                this.IsDisposed = true;
            }

            // get inner stream object before we detach it as we need it for dispose (chances are good there's a handle we need to close)
            IMessageStream<TInner> innerStream = _innerStream;
            // Non-recursive here because the inner stream's own Dispose handles its chain.
            this.Detach(false);
            if (innerStream != null) { innerStream.Dispose(); }
            // OnDispose runs after the inner stream is disposed and detached, so overrides cannot
            // use InnerStream.
            OnDispose();

            // signal end of object's life to outside world
            if (Disposed != null)
            {
                // Raised last, so listeners such as StreamJoiner see a fully torn-down adapter.
                Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>Can override to provide additional disposal capabilities in a controlled manner.</summary>
        protected virtual void OnDispose() { }

        #endregion
    }
}
