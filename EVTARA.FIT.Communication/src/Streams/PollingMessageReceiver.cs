using System;
using System.Threading;

namespace EVTARA.FIT.Communication.Streams
{
	/// <summary>
	/// Generic message receiver that uses a polling mechanism to receive messages.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <remarks>
	/// This class is ideal for reading messages from legacy sources that needs to be polled,
	/// or if you want to add a polling mechanism to a source (like a file).
	/// 
	/// This class manages a background thread that polls the source (at no particular interval)
	/// and calls the <see cref="RaiseMessageReceived"/> method each time a message is available.
	/// Use the <see cref="MessageReceived"/> event to subscribe for messages that are returned
	/// from the <see cref="PollNext"/> method.
	/// </remarks>
	public abstract class PollingMessageReceiver<T> : IReceiveMessage<T>
	{
		#region Member Variables
		protected Thread _pollThread;
        private object _stateLock = new object();
        #endregion

		#region Polling

        private void PollLoop()
        {
            try
            {
                // IsPolling is read on each pass; Dispose clears it, so the loop ends after the
                // current PollNext returns.
                while (this.IsPolling)
                {
                    try
                    {
                        // Every value returned is raised, including default values, so PollNext
                        // should block until a real message exists.
                        T msg = PollNext();
                        RaiseMessageReceived(msg);
                    }
                    catch (Exception err)
                    {
                        // By default any poll failure disposes the instance and so ends the loop.
                        // An override that does not dispose keeps polling straight away.
                        OnPollException(err);
                    }
                }
            }
            catch (ThreadAbortException)
            { }
        }

		/// <summary>
		/// Blocks until the next message is available and returns the message to the caller.
		/// </summary>
		/// <returns>The next received message.</returns>
		/// <remarks>
		/// This method performs the actual polling and retrieving of the next message. This
		/// method may get polled many times before a message is actually returned (and sent
        /// to the <see cref="MessageReceived"/> event).
		/// </remarks>
		protected abstract T PollNext();

		/// <summary>
		/// Called when a poll exception occurs.
		/// </summary>
		/// <param name="e">The exception to handle.</param>
		protected virtual void OnPollException(Exception e)
		{
			// By default close this instance when polling fails.
			Dispose();
		}

		/// <summary>
		/// Raises the <see cref="MessageReceived"/> event.
		/// </summary>
		/// <param name="msg">The received message.</param>
		protected virtual void RaiseMessageReceived(T msg)
		{
			if (MessageReceived != null)
			{
				MessageReceived(this, msg);
			}
		}

        /// <summary>
        /// Gets a value indicating if this instance is currently polling messages from the source.
        /// </summary>
        public bool IsPolling { get; private set; }

        /// <summary>
        /// Starts polling for messages if it is not already polling.
        /// </summary>
        public void StartPolling()
        {
            lock (_stateLock)
            {
                if (IsDisposed)
                {
                    throw new ObjectDisposedException(this.GetType().Name, "Cannot start polling after disposed.");
                }

                // Just return if polling has started.
                if (IsPolling)
                {
                    return;
                }

                // Runs under the state lock before the thread starts; an exception here leaves
                // polling stopped.
                PrepareForPolling();

                this.IsPolling = true;
                _pollThread = new Thread(PollLoop);
                // A background thread, so a blocked PollNext does not keep the process alive.
                _pollThread.IsBackground = true;
                _pollThread.Start();
            }
        }

        /// <summary>
        /// Gets a value indicating if this instance has been disposed.
        /// </summary>
		public bool IsDisposed { get; private set; }

        /// <summary>
        /// Occurs when this instance is disposed.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Disposes all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            lock (_stateLock)
            {
                if (IsDisposed)
                    return;

                // Only the flag is cleared here. The thread is neither joined nor aborted, so a
                // PollNext call in progress finishes first.
                IsPolling = false;
                IsDisposed = true;
                DisposeImpl();
            }

            if (Disposed != null)
            {
                Disposed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Code to execute before polling messages from the source.
        /// </summary>
		protected virtual void PrepareForPolling()
		{ }

        /// <summary>
        /// Code to execute after closing.
        /// </summary>
		protected virtual void DisposeImpl()
		{ }
		#endregion

		#region IMessageReceiver<T> Members

		public event EventHandler<T> MessageReceived;
		#endregion
	}
}
