using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Streams
{
    /// <summary>
    /// Implementats a polling pattern for <see cref="IMessageStream&lt;T&gt;"/>s.
    /// </summary>
    /// <typeparam name="T">The type of message the stream sends and receives.</typeparam>
	public abstract class PollingMessageStream<T> : PollingMessageReceiver<T>, IMessageStream<T>
	{
        private IDictionary<string,object> _properties;
        /// <summary>
        /// This lock is separate from the base class lock, so Open and Dispose are not serialized
        /// against each other.
        /// </summary>
        private object _stateLock = new object();

	    #region IMessageReceiver<T> Members

	    public abstract void Send(T msg);

	    #endregion

		#region IMessageStream<T> Members

        /// <summary>
        /// Gets the connection string used to open this instance.
        /// </summary>
		public string ConnectionString { get; protected set; }

        /// <summary>
        /// Gets the <see cref="Communication.ConnectionType"/> for this instance.
        /// </summary>
		public ConnectionType ConnectionType { get; protected set; }

        /// <summary>
        /// Attemtps to open this instance.
        /// </summary>
        /// <returns>true if this instance was opened.</returns>
		public bool Open()
		{
            lock (_stateLock)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name, "Cannot open after disposed.");
                }
                if (IsOpen)
                {
                    return true;
                }

                // Do actual work.
                if (OpenImpl())
                {
                    this.IsOpen = true;
                    StartPolling();
                    return true;
                }

            }
            // Reached only when OpenImpl fails; the stream stays closed and can be opened again.
            return false;
		}


        /// <summary>
        /// Gets a value indicating if this instance is open.
        /// </summary>
		public bool IsOpen { get; private set; }

		#endregion

        /// <summary>
        /// Opens communication with the underlying source.
        /// </summary>
        /// <returns>true if successfulll opened...false otherwise.</returns>
        protected abstract bool OpenImpl();

        protected override void DisposeImpl()
        {
            this.IsOpen = false;

        }

        /// <summary>
        /// Returns the properties for this instance.
        /// </summary>
        public IDictionary<string,object> Properties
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
	}
}
