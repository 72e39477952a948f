/*
 * Moves data read from a device stream onto a worker queue, so that handlers run on the queue's
 * own thread instead of the stream's thread. Raw DataRead events from the stream are enqueued, and
 * EventProc later passes each one to the handlers attached to this object's DataRead event. The
 * input adapter is given this object through Adapt, and DeviceMessageReceived subscriptions go
 * straight to that adapter. Reconnect swaps the underlying stream under the same lock that
 * dispatch holds.
 */
using System;

using System.Diagnostics.Contracts;
using System.Threading;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Devices
{
	[Obsolete("Use QueuedStreamAdapter in EVTARA.FIT.Communication.")]
	public class InputStreamQueue : IDeviceMessageReceived, IDeviceInputStream, IDisposable
	{
		#region Data members

		protected IDeviceInputStream _inStream;
		protected IInputStreamAdapter _inAdapter;

		protected ThreadProcQueue<DataEventArgs> _queue;

		protected EventHandler<DataEventArgs> _dataReadDelegate;

		protected readonly object _lock;

		#endregion // Data members

		#region Public events

		public event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived
		{
			add
			{
				_inAdapter.DeviceMessageReceived += value;
			}
			remove
			{
				_inAdapter.DeviceMessageReceived -= value;
			}
		}

		/// <summary>
		/// Explicit so that callers reach it only through IDeviceInputStream; handlers added here
		/// run on the queue thread.
		/// </summary>
		event EventHandler<DataEventArgs> IDeviceInputStream.DataRead
		{
			add
			{
				_dataReadDelegate += value;
			}
			remove
			{
				_dataReadDelegate -= value;
			}
		}
		
		public event EventHandler<ExceptionEventArgs> MessageProcException
		{
			add
			{
				_queue.ExceptionThrown += value;
			}
			remove
			{
				_queue.ExceptionThrown -= value;
			}
		}

		#endregion // Public events

		#region Construction

		public InputStreamQueue(IDeviceInputStream inStream, IInputStreamAdapter inAdapter)
		{
			if (inStream == null)
			{
				throw new ArgumentNullException("inStream");
			}
			if (inAdapter == null)
			{
				throw new ArgumentNullException("inAdapter");
			}

			_lock = new object();

			_inAdapter = inAdapter;
			_inStream = inStream;
			_inStream.DataRead += inStream_DataRead;

			_queue = new ThreadProcQueue<DataEventArgs>(EventProc, null, false);
			_queue.Start();

			// Adapt is called last, after the stream subscription is made and the queue has
			// started.
			_inAdapter.Adapt(this);
		}

		#endregion // Construction

		#region Public methods

		public void Reconnect(IDeviceInputStream inStream)
		{
			if (inStream == null)
			{
				throw new ArgumentNullException("inStream");
			}
			// The same lock as EventProc, so the stream cannot change while one event is being
			// dispatched.
			lock (_lock)
			{
				if (_inStream != null)
				{
					_inStream.DataRead -= inStream_DataRead;
				}
				_inStream = inStream;
				_inStream.DataRead += inStream_DataRead;
			}
		}

		#endregion // Public methods

		#region Event handlers

		private void EventProc(DataEventArgs args)
		{
			lock (_lock)
			{
				if (_dataReadDelegate != null)
				{
					// The sender is whatever stream is current when the item is dispatched, so
					// data queued before a Reconnect is reported with the new stream as its
					// sender.
					_dataReadDelegate(_inStream, args);
				}
			}
		}

		private void inStream_DataRead(object sender, DataEventArgs args)
		{
			_queue.Enqueue(args);
		}

		#endregion // Event handlers

		public virtual void Dispose()
		{
			if (_inStream != null)
			{
				_inStream.DataRead -= inStream_DataRead;
			}

			// Shutting down input stream queue might take more than 30ms.
			// The following code will shrink the termination time,
			// which might be needed by consumers of it.
			ThreadPool.QueueUserWorkItem(o =>
				{
					if (_queue.State != PauseableThreadState.NotStarted)
					{
						if (!_queue.Terminate(1000))
						{
							_queue.Abort();
						}
					}
				}
			);
		}
	}
}
