using System;
using System.Collections.Generic;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// Uses an <see cref="MulticastDelegate"/> object to implement the <see cref="IMessageStream&lt;T&gt;.OpenCalled"/> event.
    /// </summary>
    /// <typeparam name="TMessage">The type of message this stream sends and receives.</typeparam>
    /// <remarks>
    /// This class is used as a bridge between C# and VB.NET code since <see cref="EventHandler&lt;T&gt;"/>s cannot
    /// be implemented in VB.NET code. A class derived from this class should implement methods that
    /// resend these events in VB.NET methods.
    /// 
    /// NOTE: This class does not enforce Open-Close state. The derived class should do so.
    /// </remarks>
    public class StreamController<TMessage> : IMessageStream<TMessage>
    {
        private Dictionary<string,object> _properties;

        #region Constructors
        /// <summary>
        /// Creates a new instance of StreamController.
        /// </summary>
        public StreamController()
        {
        }
        #endregion

        #region IMessageStream<TMessage> Members

        /// <summary>
        /// Gets or sets the connection string for this instance.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Occurs when the &lt;see cref="Open"/> method is called.
        /// </summary>
        /// <remarks>
        /// The listener can return false from the <see cref="Open"/> method if they
        /// are unable to open for any reason.
        /// </remarks>
        public event EventHandler<QueryEventArgs<Boolean>> OpenCalled;

        /// <summary>
        /// Prepares this instance for communication.
        /// </summary>
        /// <returns>Returns the value of the OpenCalled.Result flag.</returns>
        public bool Open()
        {
            if (this.IsOpen)
            {
                return true;
            }

            // Defaults to true, so with no listener Open succeeds. A listener can set the value to
            // false to refuse.
            var args = new QueryEventArgs<bool>(true);

            if (OpenCalled != null)
            {
                OpenCalled(this, args);
            }

            this.IsOpen = args.Value;
            // Open clears the disposed flag, so a disposed controller can be opened again.
            this.IsDisposed = false;          // Reuse instances.
            return this.IsOpen;
        }

        /// <summary>
        /// Returns a value indicating if this instance is in the Open state.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// Returns a value indicating if this instance has been disposed of.
        /// </summary>
        public bool IsDisposed { get; set; }

        /// <summary>
        /// Occurs when this instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Gets or sets the connection type for this instance.
        /// </summary>
        public ConnectionType ConnectionType { get; set; }
        #endregion

        #region ICommunicationStream Members


        /// <summary>
        /// Returns the properties for this instance.
        /// </summary>
        public IDictionary<string, object> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, object>();
                }

                return _properties;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                // Disposed is raised while IsOpen is still true, so handlers see the state from
                // before disposal.
                if (this.Disposed != null)
                {
                    this.Disposed(this, System.EventArgs.Empty);
                }             
                this.IsOpen = false;
                this.IsDisposed = true;
            }
        }
        #endregion

        #region IMessageController<TMessage> Members

        /// <summary>
        /// Sends (or raises) the <see cref="MessageSent"/> event so listeners receive the message.
        /// </summary>
        /// <param name="msg">The message to send.</param>
        public void Send(TMessage msg)
        {
            // Messages sent while the stream is closed are dropped without notice.
            if (this.IsOpen)
            {
                if (this.MessageSent != null)
                {
                    this.MessageSent(this, msg);
                }

                // The hook runs after the MessageSent listeners.
                HandleSentMessage(msg);
            }
        }


        /// <summary>
        /// Called when a message is received by this instance.
        /// </summary>
		protected virtual void HandleSentMessage(TMessage msg)
		{ }

        /// <summary>
        /// Receives messages from the local stream.
        /// </summary>
        public event EventHandler<TMessage> MessageReceived;

        /// <summary>
        /// Occurs when a message is sent from the local stream.
        /// </summary>
        public event EventHandler<TMessage> MessageSent;

        /// <summary>
        /// Sends a message to the local <see cref="MessageReceived"/> event handler(s).
        /// </summary>
        /// <param name="msg">The message received.</param>
        /// <remarks>
        /// This method has no effect if <see cref="IsOpen"/> is false.
        /// </remarks>
        public void RaiseMessageReceived(TMessage msg)
        {
            if (this.IsOpen)
            {
                if (this.MessageReceived != null)
                {
                    this.MessageReceived(this, msg);
                }
            }
        }
        #endregion
    }
}
