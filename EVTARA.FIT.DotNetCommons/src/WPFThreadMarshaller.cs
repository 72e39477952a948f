/*
 * Runs delegates on a WPF Dispatcher's thread, directly when the caller is already on it and
 * through queues otherwise. The async queue serves InvokeAsync and the timed Invoke, the sync
 * queue serves the blocking Invoke, and every enqueue also posts a drain call to the dispatcher.
 * DoInvoke runs one operation, signals its waiting caller, then drains the sync queue; the async
 * queue is drained only once no DoInvoke is active on the stack, so sync work may run nested
 * inside another operation while async work does not. When both queues are empty and nothing is
 * executing, the Idle event is posted to the dispatcher. The queues are shared across threads and
 * guarded by _lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.DotNetCommons
{
	public class WPFThreadMarshaller : IThreadMarshaller
	{
		private Dispatcher _dispatcher;
		private Queue<DispatchedOperation> _asyncQueue;
		private Queue<DispatchedOperation> _syncQueue;
		private object _lock;
		/// <summary>
		/// Stops ProcessAsyncQueue from starting a second drain while one is already running
		/// further up the stack.
		/// </summary>
		private bool _processingAsync;
		private bool _processingSync;
		/// <summary>
		/// Depth of DoInvoke calls currently on the stack; while above zero, async operations wait.
		/// </summary>
		private int _nestedDoInvokeLevel;
		/// <summary>
		/// Static, so one log sink serves every instance; null turns logging off.
		/// </summary>
		public static Action<string> LogDelegate { get; set; }

		public WPFThreadMarshaller(Dispatcher dispatcher)
		{
			_dispatcher = dispatcher;
			_lock = new object();
			_asyncQueue = new Queue<DispatchedOperation>();
			_syncQueue = new Queue<DispatchedOperation>();
			// Keeps Idle non-null, since the drain methods wrap it in new Action(Idle).
			Idle = () => { };
		}

		public bool IsInvokeRequired()
		{
			return !_dispatcher.CheckAccess();
		}

		/// <summary>
		/// On the dispatcher thread the delegate runs inline. From any other thread it goes into
		/// the async queue and the caller waits at most the timeout, e.g. 2 seconds gives 2000 ms;
		/// on timeout the operation stays queued and null is returned unless it already finished.
		/// </summary>
		public object Invoke(Delegate del, TimeSpan timeOut, params object[] args)
		{
			if(LogDelegate != null)
				LogDelegate("Invoke " + FormatDelegate(del));

			DispatchedOperation operation;

			if(System.Threading.Thread.CurrentThread == _dispatcher.Thread)
			{
				operation = new DispatchedOperation(del, args, null);
				DoInvoke(operation);
				return operation.Result;
			}

			// DoInvoke sets this in its finally block even when the delegate throws, so the caller
			// resumes with a null result while the exception surfaces on the dispatcher thread.
			System.Threading.EventWaitHandle handle = new System.Threading.AutoResetEvent(false);
			operation = EnqueueAsync(del, args, handle);
			handle.WaitOne((int)timeOut.TotalMilliseconds);

			return operation.Result;
		}

		public object Invoke(Delegate del, params object[] args)
		{
			if(LogDelegate != null)
				LogDelegate("Invoke " + FormatDelegate(del));

			DispatchedOperation operation;

			// After the dispatcher has finished shutting down, queued work would never run and the
			// untimed wait below would never end, so the delegate runs on the calling thread
			// instead.
			if((System.Threading.Thread.CurrentThread == _dispatcher.Thread) || _dispatcher.HasShutdownFinished)
			{
				operation = new DispatchedOperation(del, args, null);
				DoInvoke(operation);
				return operation.Result;
			}

			System.Threading.EventWaitHandle handle = new System.Threading.AutoResetEvent(false);
			// The sync queue is drained after every DoInvoke, including nested ones, so this
			// caller is not held up behind deferred async operations.
			operation = EnqueueSync(del, args, handle);
			handle.WaitOne();

			return operation.Result;
		}

		public void InvokeAsync(Delegate del, params object[] args)
		{
			if(LogDelegate != null)
				LogDelegate("InvokeAsync " + FormatDelegate(del));
			EnqueueAsync(del, args, null);
		}

		public void DelayInvoke(Action del, TimeSpan delay)
		{
			_dispatcher.DelayInvoke(del, delay);
		}

		/// <summary>
		/// Goes straight to the dispatcher, bypassing both queues and the Idle bookkeeping.
		/// </summary>
		public void DispatcherBeginInvoke(Delegate del, params object[] args)
		{
			_dispatcher.BeginInvoke(del, args);
		}

		private void ProcessAsyncQueue()
		{
			// Called from a posted drain or from an outermost DoInvoke; inside a nested DoInvoke
			// it returns and leaves the items for when the outermost one finishes. Since every
			// enqueue posts a drain, many posted calls find the queue already empty.
			if(_processingAsync || (_nestedDoInvokeLevel > 0))
				return;

			_processingAsync = true;
			// Snapshot used only to decide whether to log.
			var count = _asyncQueue.Count;

			if((LogDelegate != null)&&(count > 0))
				LogDelegate("Entering ProcessAsyncQueue()");

			DispatchedOperation operation = null;
			// Items enqueued by other threads while draining are picked up by this same loop.
			while(DequeueAsync(ref operation))
			{
				if(operation != null)
					DoInvoke(operation);
			}
			
			_processingAsync = false;

			if((LogDelegate != null) && (count > 0))
				LogDelegate("Leaving ProcessAsyncQueue()");

			if((_asyncQueue.Count == 0) && (_syncQueue.Count == 0) && (_nestedDoInvokeLevel == 0))
				_dispatcher.BeginInvoke(new Action(Idle));
		}

		/// <summary>
		/// Has no re-entry guard, so a delegate running here can start further sync operations that
		/// run nested.
		/// </summary>
		private void ProcessSyncQueue()
		{
			_processingSync = true;
			var count = _syncQueue.Count;

			if((LogDelegate != null) && (count > 0))
				LogDelegate("Entering ProcessSyncQueue()");

			DispatchedOperation operation = null;
			while(DequeueSync(ref operation))
			{
				if(operation != null)
					DoInvoke(operation);
			}
			
			_processingSync = false;

			if((LogDelegate != null) && (count > 0))
				LogDelegate("Leaving ProcessSyncQueue()");

			if((_asyncQueue.Count == 0) && (_syncQueue.Count == 0) && (_nestedDoInvokeLevel == 0))
				_dispatcher.BeginInvoke(new Action(Idle));
		}

		private void DoInvoke(DispatchedOperation operation)
		{
			// Raised before the delegate runs, so any drain triggered from inside it sees a
			// nonzero level and defers async work.
			_nestedDoInvokeLevel++;

			if(LogDelegate != null)
				LogDelegate("Entering DoInvoke(). Nested invoke level = " + _nestedDoInvokeLevel.ToString());

			var del = operation.Del;
			var args = operation.Args;
			try
			{
				if(LogDelegate != null)
					LogDelegate("Invoking " + FormatDelegate(del));
				// Result is stored before the wait handle is set, so a waiting caller reads the
				// finished value.
				operation.Result = del.DynamicInvoke(args);
			}
			catch
			{
				// Clears the flag so an exception escaping from an async drain does not leave
				// ProcessAsyncQueue blocked for good.
				_processingAsync = false;
				throw;
			}
			finally
			{
				// Only Invoke passes a handle; InvokeAsync and inline calls carry null and signal
				// nothing.
				var handle = operation.WaitHandle as System.Threading.EventWaitHandle;
				if(handle != null)
					handle.Set();

				ProcessSyncQueue();

				_nestedDoInvokeLevel--;

				if(LogDelegate != null)
					LogDelegate("Leaving DoInvoke(). Nested invoke level = " + _nestedDoInvokeLevel.ToString());

				// Only the outermost call drains async work, and that may in turn post the Idle
				// event.
				if(_nestedDoInvokeLevel == 0)
					ProcessAsyncQueue();
			}
		}

		#region Queue funcs

		private DispatchedOperation EnqueueAsync(Delegate del, object[] args, object waitHandle)
		{
			DispatchedOperation operation;
			// Enqueue and the drain post share the lock, so concurrent callers each add their item
			// and post one drain call.
			lock(_lock)
			{
				operation = new DispatchedOperation(del, args, waitHandle);
				_asyncQueue.Enqueue(operation);
				if(LogDelegate != null)
					LogDelegate("Async enqueued. Count = " + _asyncQueue.Count.ToString());
				_dispatcher.BeginInvoke(new Action(ProcessAsyncQueue));
			}

			return operation;
		}

		/// <summary>
		/// Returns true when an item was taken; on an empty queue operation keeps its previous
		/// value, which the caller's loop then ignores.
		/// </summary>
		private bool DequeueAsync(ref DispatchedOperation operation)
		{
			var hasMoreItems = false;
			lock(_lock)
			{
				if(_asyncQueue.Count > 0)
				{
					operation = _asyncQueue.Dequeue();
					hasMoreItems = true;
					if(LogDelegate != null)
						LogDelegate("Async dequeued. Count = " + _asyncQueue.Count.ToString());
				}
			}
			return hasMoreItems;
		}

		private DispatchedOperation EnqueueSync(Delegate del, object[] args, object waitHandle)
		{
			DispatchedOperation operation;
			lock(_lock)
			{
				operation = new DispatchedOperation(del, args, waitHandle);
				_syncQueue.Enqueue(operation);
				if(LogDelegate != null)
					LogDelegate("Sync enqueued. Count = " + _syncQueue.Count.ToString());
				_dispatcher.BeginInvoke(new Action(ProcessSyncQueue));
			}

			return operation;
		}

		private bool DequeueSync(ref DispatchedOperation operation)
		{
			var hasMoreItems = false;
			lock(_lock)
			{
				if(_syncQueue.Count > 0)
				{
					operation = _syncQueue.Dequeue();
					hasMoreItems = true;
					if(LogDelegate != null)
						LogDelegate("Sync dequeued. Count = " + _syncQueue.Count.ToString());
				}
			}
			return hasMoreItems;
		}

		#endregion

		#region Private classes

		/// <summary>
		/// Result is written on the dispatcher thread and read by the waiting caller after the
		/// handle is set.
		/// </summary>
		private class DispatchedOperation
		{
			public Delegate Del;
			public object[] Args;
			public object Result;
			public object WaitHandle;

			public DispatchedOperation(Delegate del, object[] args, object waitHandle)
			{
				Del = del;
				Args = args;
				WaitHandle = waitHandle;
			}
		}
		#endregion

		private static string FormatDelegate(Delegate del)
		{
			var typeStr = del.Method.DeclaringType.Name;
			// Delegates whose method is declared on a type named CommandDispatcher log as
			// "[command]"; others log as the type name, " | ", and the method signature.
			return (typeStr == "CommandDispatcher") ? "[command]" : typeStr + " | " + del.Method.ToString();
		}

		/// <summary>
		/// Raised through BeginInvoke, so handlers run later on the dispatcher thread, possibly
		/// after new work has been queued.
		/// </summary>
		public event Action Idle;
	}
}
