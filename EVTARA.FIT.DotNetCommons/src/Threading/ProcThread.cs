using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Timers;

namespace EVTARA.FIT.DotNetCommons.Threading
{
  /// <summary>
  /// Encapsulates a WaitHandle with a timeout
  /// </summary>
  public class TimedResetEvent : EventWaitHandle
  {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="waitTimeout">The timeout for waiting on the TimedResetEvent in milliseconds</param>
      /// <param name="initialState">Whether or not the WaitHandle starts signaled</param>
      /// <param name="resetMode">The reset mode for the WaitHandle</param>
      public TimedResetEvent(int waitTimeout, bool initialState, EventResetMode resetMode) : base(initialState, resetMode)
      {
          WaitTimeout = waitTimeout;
      }

      /// <summary>
      /// Constructor: Defaults ResetMode to ManualReset
      /// </summary>
      /// <param name="waitTimeout">The timeout for waiting on the TimedResetEvent in milliseconds</param>
      /// <param name="initialState">Whether or not the WaitHandle starts signaled</param>
      public TimedResetEvent(int waitTimeout, bool initialState) : this(waitTimeout, initialState, EventResetMode.ManualReset)
      {
      }

      /// <summary>
      /// The timeout for waiting on the TimedResetEvent in milliseconds
      /// </summary>
      public int WaitTimeout { get; set; }

      /// <summary>
      /// Wait for the WaitHandle for WaitTimeout milliseconds.
      /// </summary>
      /// <returns>False if it timed out.</returns>
      public override bool WaitOne()
      {
          // Every parameterless WaitOne uses WaitTimeout; Timeout.Infinite (-1) waits without
          // limit. Returns false on timeout.
          return base.WaitOne(WaitTimeout);
      }
  }

  /// <summary>
  /// Base class for ThreadProcQueue
  /// </summary>
  public abstract class ThreadProcQueue
  {
    /// <summary>
    /// Occurs when a user-provided procRoutine associated with an item passed to ThreadProcQueue.Enqueue()
    /// throws an unhandled exception, or when an exception escapes the routine pumping the ThreadProcQueue object.
    /// </summary>
    /// <remarks>
    /// <para>If this event is handled, the queue will automatically proceed on to next item.</para>
    /// <para>If not handled, the exception will cause the pumping routine to immediately exit,
    /// and will therefore no longer service any additional items.</para></remarks>
    public event EventHandler<ExceptionEventArgs> ExceptionThrown
    {
        // The accessors only forward to the protected field, so derived classes can test for
        // subscribers and raise the event directly.
        add
        {
            _exceptionThrownEvent += value;
        }
        remove
        {
            _exceptionThrownEvent -= value;
        }
    }

    /// <summary>
    /// This Method will Process the remaining items in the queue that is associated with the calling thread.
    /// Throws an InvalidOperation exception if the thread is not associated with the Queue.
    /// </summary>
    public static void ProcessRemainingItems()
    {
        // A limit of 0 lets this drain run but makes any drain nested inside it return at once.
        ProcessRemainingItems(0);
    }

    /// <summary>
    /// Method will Process the remaining items in the queue that is associated with the calling thread.
    /// Unprocessed Queued messages will be processed depending on whether or not the maxRecursionLevel
    /// threshold has been met or exceeded.
    /// Throws an InvalidOperation exception if the thread is not associated with the Queue.
    /// </summary>
    /// <param name="maxRecursionLevel">The maximum number of recursive spin loop levels allowed.</param>
    public static void ProcessRemainingItems(int maxRecursionLevel)
    {
        // Only the queue bound to the caller's thread can be drained, so items are always
        // processed on that queue's thread.
        ThreadProcQueue queue = ThreadProcQueue.FromThread(Thread.CurrentThread);
        if(queue == null)
        {
            throw new InvalidOperationException("Wrong Thread!");
        }
        queue.ProcessRemainingItemsInternal(maxRecursionLevel);
    }

     /// <summary>
    /// Method returns the ThreadProcQueue instance active on the given thread or null if none.
    /// </summary>
    /// <returns>Returns the ThreadProcQueue instance active on the given thread or null if none.</returns>
    public static ThreadProcQueue FromThread(Thread thread)
    {
        // The scan removes entries whose queue has been collected. It stops at the first match, so
        // dead entries after it are left for a later call.
        ThreadProcQueue queue = null;
        // Queues register and look up from any thread, so the list is locked.
        lock (_instances)
        {
            // validate weak references, removing those without valid references
            for(int i = 0; i < _instances.Count; i++)
            {
                ThreadProcQueue instance = _instances[i].Target as ThreadProcQueue;
                if (instance == null)
                {
                    // the weak reference instance is no longer valid, so remove it from our local list
                    _instances.RemoveAt(i);
                    // Step back so the element that shifted into slot i is not skipped.
                    i--;
                    continue;
                }
                if(instance._thread == thread)
                {
                    queue = instance;
                    break;
                }
            }
        }
        return queue;
    }

    /// <summary>
    /// The internal thread object.
    /// </summary>
    protected Thread _thread;

    /// <summary>
    /// The instance number of this queue, used to auto-generate the thread name.
    /// </summary>
    protected int _instanceNumber;

    /// <summary>
    /// List of weak references to active ThreadProcQueue instances. Used for associating a thread with its instance.
    /// </summary>
    protected static List<WeakReference> _instances = new List<WeakReference>();

    /// <summary>
    /// This method is the abstract method that child classes must override to provide the method that
    /// will be called to process remaining items left in the queue.
    /// </summary>
    /// <param name="maxRecursionLevel">The maximum number of recursive spin loop levels allowed.</param>
    protected abstract void ProcessRemainingItemsInternal(int maxRecursionLevel);

    /// <summary>
    /// Constructor
    /// </summary>
    protected ThreadProcQueue()
    {
    }

    /// <summary>
    /// Next instance number. This is used to auto-generate the thread name if none is specified,
    /// so that each instance has a unique name.
    /// </summary>
    protected static int _NextInstanceNumber = 0;

    /// <summary>
    /// Handlers of the ExceptionThrown event.
    /// </summary>
    protected EventHandler<ExceptionEventArgs> _exceptionThrownEvent;
  }
  
    /// <summary>
    /// Class encapsulates a Queue, Event, and background thread.  This allows
    /// item processing to be pausible, allowable items will be queued for processing
    /// when the background thread is paused.  WaitHandle used to halt thread processing
    /// when paused since no items in queue will trigger it.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ThreadProcQueue<T> : ThreadProcQueue
    {
        /// <summary>
        /// Create ThreadProcQueue instance.  If procRoutine is null,
        /// the constructor will throw an ArgumentNullException.
        /// Note that an unused new thread will never terminate, so it is essential
        /// that the field is assigned or the ThreadProcQueue object will not be
        /// garbage collected.
        /// </summary>
        /// <param name="procRoutine">The queue-pumping routine.</param>
        /// <remarks>The ProcRoutine is always expected to be set.</remarks>
        /// <param name="threadName">Thread Name, allow null</param>
        /// <param name="runOnCurrentThread">
        /// If set to true, instead of creating a new thread it will use the calling thread
        /// when RunOnCurrentThread() method is called.
        /// </param>
        public ThreadProcQueue(Action<T> procRoutine, string threadName = null, bool runOnCurrentThread = false)
            : this(threadName, runOnCurrentThread)
        {
            if (procRoutine == null)
            {
                throw new ArgumentNullException("procRoutine");
            }
            // Exactly one of _procRoutine and _procFunc is set. Dequeue and DoProcRoutine choose
            // the mode by testing _procRoutine for null.
            _procRoutine = procRoutine;
        }

        /// <param name="procFunc">The queue-pumping routine.  This function returns bool. <br/>
        /// True: Enqueued item will be dequeued. <br/>
        /// False: Enqueued item will not be dequeued.</param>
        /// <remarks>The ProcRoutine is always expected to be set.</remarks>
        /// <param name="threadName">Thread Name, allow null</param>
        /// <param name="runOnCurrentThread">
        /// If set to true, instead of creating a new thread it will use the calling thread
        /// when RunOnCurrentThread() method is called.
        /// </param>
        public ThreadProcQueue(Func<T, bool> procFunc, string threadName = null, bool runOnCurrentThread = false)
            : this(threadName, runOnCurrentThread)
        {
            if (procFunc == null)
            {
                throw new ArgumentNullException("procFunc");
            }
            // In function mode the item stays at the head while procFunc runs and is removed only
            // when procFunc returns true. On false, the same item is peeked and offered again at
            // once.
            _procFunc = procFunc;
        }

        /// <summary>
        /// Root constructor
        /// </summary>
        protected ThreadProcQueue(string threadName, bool willRunOnCurrentThread)
        {
            _queue = new Queue<T>();
            _queueLock = new object();
            this._queueReadyEvent = new AutoResetEvent(false);
            this._willRunOnCurrentThread = willRunOnCurrentThread;
            // The static counter numbers queues for default thread names; for example, the third
            // queue created gets "TPQ 2".
            this._instanceNumber = Interlocked.Increment(ref _NextInstanceNumber) - 1;
            if (this._willRunOnCurrentThread)
            {
                // FromThread and IsCurrentThread match the constructing thread, not whichever
                // thread later calls RunOnCurrentThread.
                this._thread = Thread.CurrentThread;
            }
            else
            {
                this._thread = new Thread(ThreadRoutine);
                // Background, so a pump that is still running does not keep the process alive at
                // exit.
                _thread.IsBackground = true;
                if (threadName != null)
                {
                    this._thread.Name = threadName;
                }
                else
                {
                    this._thread.Name = string.Format(CultureInfo.InvariantCulture, "TPQ {0}", this._instanceNumber);
                }
            }
            this._pauseWaitHandle = new AutoResetEvent(false);
            this._stateLock = new object();
            this._started = false;
            this._running = false;
            this._doTerminate = false;
            this._terminated = false;
            // Registered weakly, so FromThread can find the queue without keeping it alive.
            lock (_instances)
            {
                _instances.Add(new WeakReference(this));
            }
        }

        public void Enqueue(T item)
        {
            lock (_queueLock)
            {
                // When the queue is full, the oldest item is dropped to make room. With
                // LengthLimit 3 and [a, b, c], Enqueue(d) leaves [b, c, d]. The default limit is
                // int.MaxValue.
                if (this._queue.Count == _lengthLimit)
                {
                    this._queue.Dequeue();
                }
                this._queue.Enqueue(item);
                // Wakes a pump waiting on an empty queue. The auto-reset event stays set if nobody
                // waits, so the next wait returns at once.
                this._queueReadyEvent.Set();
            }
        }

        public int Count
        {
            get
            {
                int result = 0;
                lock (_queueLock)
                {
                    result = this._queue.Count;
                }
                return result;
            }
        }

        protected int _lengthLimit = int.MaxValue;

        public int LengthLimit
        {
            get
            {
                return _lengthLimit;
            }
            set
            {
                // Zero or negative limits are rejected. Lowering the limit drops the oldest items
                // at once; for example, 5 items under a new limit of 2 keeps the newest 2.
                if (value < 1)
                {
                    throw new ArgumentException("Value must be greater than zero.");
                }

                lock (_queueLock)
                {
                    _lengthLimit = value;
                    while (_queue.Count > _lengthLimit)
                    {
                        _queue.Dequeue();
                    }
                }
            }
        }

        public bool Started
        {
            get
            {
                return _started;
            }
        }

        /// <summary>
        /// Also true before Start, since _running starts false.
        /// </summary>
        public bool Paused
        {
            get
            {
                return !_running;
            }
        }

        public bool Terminated
        {
            get
            {
                return _terminated;
            }
        }

        /// <summary>
        /// Checked in priority order: not started, then terminating or terminated, then running or
        /// paused. A paused queue that is asked to terminate therefore reports Terminating.
        /// </summary>
        public PauseableThreadState State
        {
            get
            {
                lock (_stateLock)
                {
                    if (!this._started)
                    {
                        return PauseableThreadState.NotStarted;
                    }
                    else if (this._doTerminate)
                    {
                        if (this._terminated)
                        {
                            return PauseableThreadState.Terminated;
                        }
                        else
                        {
                            return PauseableThreadState.Terminating;
                        }
                    }
                    else if (this._running)
                    {
                        return PauseableThreadState.Running;
                    }
                    else
                    {
                        return PauseableThreadState.Paused;
                    }
                }
            }
        }

        public void Start()
        {
            lock (_stateLock)
            {
                if (!this._terminated)
                {
                    if (!this._started)
                    {
                        // For a run-on-current-thread queue the first Start does nothing, because
                        // only RunOnCurrentThread starts it. Once started, Start acts as Resume.
                        // After termination it does nothing, since a Thread cannot be started
                        // twice.
                        if (!_willRunOnCurrentThread)
                        {
                            this._started = true;
                            this._running = true;
                            this._doTerminate = false;
                            this._terminated = false;
                            this._thread.Start();
                        }
                    }
                    else
                    {
                        this.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the caller, because ThreadRoutine runs on this thread until termination. State is
        /// switched under the lock, but the pump runs outside it so Pause, Resume and Terminate can
        /// still take the lock.
        /// </summary>
        public void RunOnCurrentThread()
        {
            if (!_willRunOnCurrentThread)
            {
                throw new InvalidOperationException(
                    "Cannot call RunOnCurrentThread because the constructor argument willRunOnCurrentThread was not set to true.");
            }

            bool runNow = false;
            lock (_stateLock)
            {
                if (!this._terminated)
                {
                    if (!this._started)
                    {
                        this._started = true;
                        this._running = true;
                        this._doTerminate = false;
                        this._terminated = false;
                        runNow = true;
                    }
                    else
                    {
                        this.Resume();
                    }
                }
            }

            if (runNow)
            {
                ThreadRoutine();
            }
        }

        /// <summary>
        /// Only clears the flag. The pump checks it between items, so an item in progress finishes
        /// first.
        /// </summary>
        public void Pause()
        {
            lock (_stateLock)
            {
                if (this._started && !this._terminated)
                {
                    this._running = false;
                }
            }
        }

        public void Resume()
        {
            lock (_stateLock)
            {
                if (this._started && !this._terminated)
                {
                    this._running = true;
                    // The auto-reset handle releases a pump blocked by a pause.
                    this._pauseWaitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Pauses now and resumes after durationMS from a timer thread. Does nothing if the queue
        /// is already paused. The timer is created on first use and reused, and System.Timers.Timer
        /// rejects an interval of zero or less.
        /// </summary>
        public void Sleep(int durationMS)
        {
            if (_sleepTimer == null)
            {
                _sleepTimer = new System.Timers.Timer();
                _sleepTimer.Elapsed += new ElapsedEventHandler(sleepTimer_Elapsed);
            }
            if (!this.Paused)
            {
                this.Pause();
                _sleepTimer.Stop();
                _sleepTimer.Interval = durationMS;
                _sleepTimer.Start();
            }
        }

        /// <summary>
        /// Stopped first because the timer auto-resets, so each Sleep resumes only once.
        /// </summary>
        private void sleepTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if(_sleepTimer != null)
                _sleepTimer.Stop();
            this.Resume();          
        }
        
        /// <summary>
        /// Sets both events so a pump blocked on a pause or on an empty queue wakes, sees
        /// _doTerminate and exits. Items still queued are not processed, and this method does not
        /// wait.
        /// </summary>
        public void Terminate()
        {
            lock (_stateLock)
            {
                if (this._started && !this._terminated)
                {
                    this._doTerminate = true;
                    this._pauseWaitHandle.Set();
                    this._queueReadyEvent.Set();
                }
            }
        }

        /// <summary>
        /// Like Terminate, but joins the pump thread for up to timeOutMS. Returns false only if the
        /// thread is still alive then, and true when there was nothing to stop.
        /// </summary>
        public bool Terminate(int timeOutMS)
        {
            bool result = true;
            bool join = false;
            lock (_stateLock)
            {
                if (this._started && !this._terminated)
                {
                    this._doTerminate = true;
                    this._pauseWaitHandle.Set();
                    this._queueReadyEvent.Set();
                    join = true;
                }
            }

            if (join)
            {
                result = _thread.Join(timeOutMS);
            }

            return result;
        }

        /// <summary>
        /// ThreadRoutine catches the abort, and its finally block marks the queue terminated.
        /// </summary>
        public void Abort()
        {
            if (this._started && !this._terminated)
            {
                this._thread.Abort();
            }
        }

        public void Clear()
        {
            lock (_queueLock)
            {
                this._queue.Clear();
            }
        }

        /// <summary>
        /// Returns true at once if the queue is empty; otherwise polls under the lock until it is
        /// empty or timeoutMS passes (-1 waits without limit). In action mode "empty" means taken
        /// off the queue, so the last item may still be running.
        /// </summary>
        public bool WaitForQueueEmpty(int timeoutMS)
        {
          lock (_queueLock)
          {
            if (_queue.Count == 0)
            {
              return true;
            }
          }
          return SpinWait.SpinUntil(() =>
          {
            lock (_queueLock)
            {
              return this._queue.Count == 0;
            }
          }, timeoutMS);         
        }

        /// <summary>
        /// Throws only while Running. In any other state it returns a copy of the queue, oldest
        /// first.
        /// </summary>
        public T[] GetUnprocessedItems()
        {
            if (this.State == PauseableThreadState.Running)
            {
                throw new InvalidOperationException("Call is not valid when State is Running.");
            }
            T[] result = null;

            lock (_queueLock)
            {
                result = this._queue.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Returns true if the caller is on the thread managed by this ThreadProcQueue.
        /// </summary>
        public bool IsCurrentThread()
        {
            return this._thread == Thread.CurrentThread;
        }

        /// <summary>
        /// Action mode removes the head; function mode only peeks and leaves removal to
        /// DoProcRoutine. On an empty queue it returns false and leaves item unchanged.
        /// </summary>
        private bool Dequeue(ref T item)
        {
            bool result = false;

            lock (_queueLock)
            {
                if (this._queue.Count > 0)
                {
                    if (_procRoutine != null)
                    {
                        item = this._queue.Dequeue();
                    }
                    else
                    {
                        item = this._queue.Peek();
                    }
                    result = true;
                }
            }

            return result;
        }

        private void TryDoProcRoutine(T curItem)
        {
            // With no subscribers, exceptions propagate straight out, end ThreadRoutine and mark
            // the queue terminated.
            if (_exceptionThrownEvent == null)
            {
                DoProcRoutine(curItem);
            }
            else
            {
                try
                {
                    DoProcRoutine(curItem);
                }
                catch (Exception e)
                {
                    // Aborts are never passed to handlers, so Abort still ends the pump.
                    if (e is ThreadAbortException)
                    {
                        throw;
                    }
                    ExceptionEventArgs args = new ExceptionEventArgs(e, this);
                    _exceptionThrownEvent(this, args);
                    //Unhandled exceptions must be rethrown from the BG thread
                    //for backwards compatibility
                    if (!args.Handled)
                    {
                        throw;
                    }
                    // A handled failure moves on to the next item; in function mode the failed
                    // item is still at the head.
                    if (_procRoutine == null)
                    {
                        lock (_queueLock)
                        {
                            if (this._queue.Count > 0)
                            {
                                this._queue.Dequeue();
                            }
                        }
                    }
                }
            }
        }

        private void DoProcRoutine(T curItem)
        {
            if (_procRoutine != null)
            {
                _procRoutine(curItem);
            }
            else
            {
                if (_procFunc(curItem))
                {
                    lock (_queueLock)
                    {
                        // The count check covers Clear or a LengthLimit trim emptying the queue
                        // while procFunc ran.
                        if (this._queue.Count > 0)
                        {
                            this._queue.Dequeue();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits while paused, drains the queue, then blocks until Enqueue or Terminate signals.
        /// _doTerminate is checked after each wait and after each item, so termination takes effect
        /// between items, never during one.
        /// </summary>
        private void ThreadRoutine()
        {
            try
            {
                T curItem = default(T);
                while (!this._doTerminate)
                {
                    if (!this._running)
                    {
                        this._pauseWaitHandle.WaitOne();
                    }
                    if (this._doTerminate)
                        break;

                    while (Dequeue(ref curItem))
                    {
                        TryDoProcRoutine(curItem);
                        // note that it may or may not have dequeued the item
                        // (if procRoutine == null)

                        if (this._doTerminate)
                            break;

                        if (!this._running)
                        {
                            this._pauseWaitHandle.WaitOne();
                        }
                    }
                    // Enqueue sets this auto-reset event for every item, so a signal left over
                    // from items already drained causes one extra pass over an empty queue.
                    this._queueReadyEvent.WaitOne();
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // Runs on every exit path: normal termination, abort, or an exception that no
                // handler took.
                this._terminated = true;
            }
        }

        /// <summary>
        /// Drains on the calling thread with the same pause and terminate checks as ThreadRoutine,
        /// but returns when the queue is empty instead of waiting for new items.
        /// </summary>
        protected override void ProcessRemainingItemsInternal(int maxRecursionLevel)
        {
            // _recursionLevel counts nested drains, for example a procRoutine that calls
            // ProcessRemainingItems. With a limit of 1, levels 0 and 1 run and a third nested call
            // returns at once.
            if(_recursionLevel > maxRecursionLevel)
            {
                return;
            }
            _recursionLevel++;
            T curItem = default(T);
            while(Dequeue(ref curItem))
            {
                TryDoProcRoutine(curItem);
                if (this._doTerminate)
                    break;
                if (!this._running)
                    this._pauseWaitHandle.WaitOne();
            }
            _recursionLevel--;
        }

        protected Queue<T> _queue;
        protected object _queueLock;
        protected AutoResetEvent _queueReadyEvent;
        protected bool _willRunOnCurrentThread;
        protected Action<T> _procRoutine;
        protected Func<T, bool> _procFunc;
        protected bool _running;
        protected bool _doTerminate;
        protected bool _started;
        protected bool _terminated;
        protected object _stateLock;
        protected AutoResetEvent _pauseWaitHandle;
        protected System.Timers.Timer _sleepTimer;
        private int _recursionLevel = 0;
    }
}
