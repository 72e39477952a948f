using System;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.Devices
{
	/// <summary>
	/// Every message goes through one worker thread, so writes reach the stream in the order they
	/// were queued.
	/// </summary>
	[Obsolete( "Use QueuedStreamAdapter in EVTARA.FIT.Communication." )]
	public class OutputMessageQueue : ISendDeviceMessage, IDisposable
	{
		protected IDeviceOutputStream _outStream;
		protected IOutputStreamAdapter _outAdapter;
		protected ThreadProcQueue< DeviceMessage > _queue;
		protected readonly object _lock;
		protected int _syncWaitTimeOut = 5000;

		#region Events

		public event EventHandler< ExceptionEventArgs > MessageProcException
		{
			add { _queue.ExceptionThrown += value; }
			remove { _queue.ExceptionThrown -= value; }
		}

		#endregion

		public OutputMessageQueue( IDeviceOutputStream outStream ) :
			this( outStream, null )
		{
		}

		/// <summary>
		/// A null adapter means raw bytes are written straight to the stream. The worker starts
		/// only after the adapter is attached, so the first message cannot miss it.
		/// </summary>
		public OutputMessageQueue( IDeviceOutputStream outStream, IOutputStreamAdapter outAdapter )
		{
			if ( outStream == null )
			{
				throw new ArgumentNullException( "outStream" );
			}
			else
			{
				_lock = new object();
				_outStream = outStream;
				_outAdapter = outAdapter;

				_queue = new ThreadProcQueue< DeviceMessage >( MsgProc, null, false );

				if ( _outAdapter != null )
				{
					_outAdapter.Adapt( _outStream );
				}

				_queue.Start();
			}
		}

		#region SyncWaitTimedOut Event

		public event EventHandler SyncWaitTimedOut;

		/// <summary>
		/// How long, in milliseconds, the worker waits for a message's WaitHandle before it raises
		/// SyncWaitTimedOut and goes on with the queue.
		/// </summary>
		public int SyncWaitTimeOut
		{
			get
			{
				return _syncWaitTimeOut;
			}
			set
			{
				_syncWaitTimeOut = value;
			}
		}

		#endregion

		/// <summary>
		/// Runs on the queue thread. The lock stops Reconnect from swapping the stream while a
		/// message is being written.
		/// </summary>
		private void MsgProc( DeviceMessage msg )
		{
			lock ( _lock )
			{
				if ( _outAdapter != null )
				{
					_outAdapter.SendDeviceMessage( msg );
				}
				else
				{
					_outStream.Write( msg.Data, 0, msg.Data.Length );
				}
			}

			// Although the original message has been sent, we don't proceed with
			// the rest of the queue until action has been marked complete elsewhere.
			// The advantage to this scheme is that devices which assign a queue
			// to a device and expect synchronous behavior get it automatically.
			if ( msg.WaitHandle != null )
			{
				// A handle not signalled within SyncWaitTimeOut raises SyncWaitTimedOut, and the
				// queue goes on.
				if ( !msg.WaitHandle.WaitOne( _syncWaitTimeOut ) )
				{
					if ( SyncWaitTimedOut != null )
					{
						SyncWaitTimedOut( msg, EventArgs.Empty );
					}
				}
			}
		}

		/// <summary>
		/// Adapt is called again because the adapter is bound to the stream it was last given.
		/// </summary>
		public void Reconnect( IDeviceOutputStream outStream )
		{
			lock ( _lock )
			{
				_outStream = outStream;

				if ( _outAdapter != null )
				{
					_outAdapter.Adapt( _outStream );
				}
			}
		}

		#region IMessageSender Members

		/// <summary>
		/// Returns at once. The message is written later on the queue thread, and any exception
		/// there is raised through MessageProcException.
		/// </summary>
		public void SendDeviceMessage( DeviceMessage msg )
		{
			_queue.Enqueue( msg );
		}
		public void Clear()
		{
			_queue.Clear();
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Gives the worker one second to finish before it is aborted. Messages still queued at
		/// that point may never be sent.
		/// </summary>
		public virtual void Dispose()
		{
			if ( _queue.State != PauseableThreadState.Terminated )
			{
				// With so many threads running in so many places in the FIT software,
				// we have to make sure that this thread doesn't keep the main FIT.exe
				// thread from killing us after we close.  If these threads get hung,
				// we have to abort them to keep the app exiting cleanly, and not
				// leaking memory.
				if ( !_queue.Terminate( 1000 ) )
				{
					_queue.Abort();
				}
			}
		}

		/// <summary>
		/// Waits for the queue to be empty, or for the specified period of time to elapse.
		/// </summary>
		/// <param name="timeout">The amount of time, in milliseconds, to wait in this method.</param>
		/// <returns><c>true</c> if the queue is empty; otherwise, <c>false</c>.</returns>
		public bool WaitForQueueEmpty( int timeout )
		{
			return _queue.WaitForQueueEmpty( timeout );
		}
		#endregion
	}
}
