/*
 * Lets callers block for a reply without polling: each caller registers a wait entry in a shared
 * linked list under a lock, optionally sends a message, then waits on its own manual-reset event.
 * The receiver's MessageReceived handler walks the list in registration order, hands the message
 * to every matching entry, signals it and unlinks it, so one message can wake several
 * non-exclusive waiters. Entries whose wait fails or whose send throws are unlinked later on a
 * thread-pool thread. The entry itself is returned as the result, carrying the message and the
 * TimedOut flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Thread-safe message synchronizer class
  /// Allows sending and receiving messages synchronously
  /// without polling or busy waiting
  /// Simply pass the existing comm stream object, or a sender and a receiver,
  /// to construct the synchronizer.
  /// Supports SendAndReceive, Receive and ReceiveNext, all thread-safe
  /// methods. Readers will be queued and notified in the order in which
  /// they arrive (First in first out order).
  /// Supports matching only specific messages if a matchFunc is provided.
  /// </summary>
  public class MessageSynchronizer<TMessage> : IMessageSynchronizer<TMessage>, ISendMessage<TMessage>, IDetachable, IDisposable
  {
    private static ILogger Logger = LoggingService.GetLogger(typeof(MessageSynchronizer<TMessage>));

    /// <summary>
    /// Keeps track of each waiting reader.
    /// </summary>
    protected class WaitEntry : IReceivedMessage<TMessage>
    {
      public WaitEntry(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch)
      {
        WaitEvent = waitEvent;
        MatchFunc = matchFunc;
        ExclusiveMatch = exclusiveMatch;
      }

      public EventWaitHandle WaitEvent { get; private set; }
      public Func<TMessage, bool> MatchFunc { get; private set; }
      public bool ExclusiveMatch { get; private set; }

      /// <summary>
      /// Message is filled in by OnMessageReceived and TimedOut by DoSendAndWait, which is why
      /// these two setters are public while the rest are fixed at construction.
      /// </summary>
      public TMessage Message { get; set; }
      public bool TimedOut { get; set; }
    }

    private object _lock;
    /// <summary>
    /// Waiting readers in registration order; a linked list lets a known node be unlinked without
    /// searching.
    /// </summary>
    private LinkedList<WaitEntry> _queue;
    private ISendMessage<TMessage> _sender;
    private IReceiveMessage<TMessage> _receiver;
    /// <summary>
    /// Optional handle that wakes every waiter at once when signaled; null means waits depend only
    /// on their own event and timeout.
    /// </summary>
    private EventWaitHandle _abortAllWaitHandle;

    public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver)
    {
      _lock = new object();
      _queue = new LinkedList<WaitEntry>();
      _sender = sender;
      _receiver = receiver;
      _receiver.MessageReceived += new EventHandler<TMessage>(stream_MessageReceived);
    }

    /// <summary>
    /// One object serves as both sender and receiver; Detach and Dispose compare the two fields so
    /// it is not detached or disposed twice.
    /// </summary>
    public MessageSynchronizer(IMessageStream<TMessage> stream)
      : this(stream, stream)
    {
    }

    /// <summary>
    /// Sends directly, with no wait entry and no reply matching.
    /// </summary>
    void ISendMessage<TMessage>.Send(TMessage msg)
    {
      _sender.Send(msg);
    }

    public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1)
    {
      return DoSendAndWait(msg, matchFunc, exclusiveMatch, timeout, true, null);
    }

    public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<TMessage, bool> matchFunc, int timeout)
    {
      return DoSendAndWait(msg, matchFunc, false, timeout, true, null);
    }

    public IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1)
    {
      return DoSendAndWait(default(TMessage), matchFunc, exclusiveMatch, timeout, false, null);
    }

    public IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, int timeout)
    {
      return DoSendAndWait(default(TMessage), matchFunc, false, timeout, false, null);
    }

    public IReceivedMessage<TMessage> ReceiveNext(int timeout = -1)
    {
      return DoSendAndWait(default(TMessage), null, false, timeout, false, null);
    }

    /// <summary>
    /// Setting this handle will cause all waiting readers to be aborted immediately
    /// </summary>
    public EventWaitHandle AbortAllWaitHandle
    {
        get { return _abortAllWaitHandle; }
        set { _abortAllWaitHandle = value; }
    }

    // Executes send and wait logic
    protected IReceivedMessage<TMessage> DoSendAndWait(TMessage msg, Func<TMessage, bool> matchFunc, bool exclusiveMatch, int timeout, bool send, object custom)
    {
      // Only -1 means infinite; -5 throws, while 0 checks the wait once without blocking.
      if (timeout < 0 && timeout != -1)
        throw new ArgumentOutOfRangeException("timeout", "Timeout must either be greater than or equal to 0, or exactly -1 (to specify infinite time out).");
      ManualResetEvent waitHandle = new ManualResetEvent(false);
      WaitEntry waitEntry = NewWaitEntry(waitHandle, matchFunc, exclusiveMatch, custom);
      // The entry is queued before sending so a reply that arrives before Wait starts still finds
      // it; the manual-reset event stays set, so the later Wait returns at once.
      LinkedListNode<WaitEntry> node = Enqueue(waitEntry);
      if (send)
      {
        // A failed send leaves no entry behind to take later messages.
        try { _sender.Send(msg); }
        catch { Remove(node); throw; }
      }

      // A signaled abort handle also yields false here, so an aborted wait is reported as TimedOut
      // just like an expired one.
      bool received = Wait(waitHandle, timeout);
      if (!received)
        Remove(node);
      waitEntry.TimedOut = !received;
      return waitEntry;
    }

    private LinkedListNode<WaitEntry> Enqueue(WaitEntry entry)
    {
      LinkedListNode<WaitEntry> node = null;
      lock (_lock)
      {
        node = _queue.AddLast(entry);
      }
      return node;
    }

    /// <summary>
    /// Unlinking runs on the thread pool so the caller does not block on the lock;
    /// LinkedList.Remove throws when OnMessageReceived has already unlinked the node, and that
    /// exception is swallowed.
    /// </summary>
    private void Remove(LinkedListNode<WaitEntry> node)
    {
      ThreadPool.QueueUserWorkItem((o) =>
        {
          lock (_lock)
          {
            try
            {
              _queue.Remove(node);
            }
            catch { }
          }
        });
    }

    private bool Wait(WaitHandle wait, int timeout)
    {
      // WaitAny returns 0 only for the caller's own event; index 1 (abort) and WaitTimeout both
      // count as not received. The handle is read when the wait starts, so setting it later does
      // not affect waits already in progress.
      if (_abortAllWaitHandle != null)
        return WaitHandle.WaitAny(new WaitHandle[] {wait, _abortAllWaitHandle}, timeout) == 0;
      else
        return wait.WaitOne(timeout);
    }

    private void stream_MessageReceived(object sender, TMessage e)
    {
      OnMessageReceived(e);
    }

    private void OnMessageReceived(TMessage msg)
    {
      lock (_lock)
      {
        LinkedListNode<WaitEntry> node = _queue.First;
        bool matchedAFunc = false;
        while (node != null)
        {
          // The next node is captured first because the current one may be unlinked below.
          LinkedListNode<WaitEntry> nextNode = node.Next;
          WaitEntry entry = node.Value;
          // Once an exclusive entry takes a message, later exclusive entries skip it, while
          // non-exclusive ones still receive it. Example with all matching: [A plain, B exclusive,
          // C exclusive, D plain] signals A, B and D, and C keeps waiting.
          if (!(entry.ExclusiveMatch && matchedAFunc) && IsMatch(msg, entry))
          {
            if (entry.ExclusiveMatch)
              matchedAFunc = true;
            entry.Message = msg;
            entry.WaitEvent.Set();
            _queue.Remove(node);
          }
          node = nextNode;
        }
      }
    }

    // Called when a message is received. 
    // Checks to see if the message matches the wait entry.
    protected virtual bool IsMatch(TMessage msg, WaitEntry entry)
    {
      // A null predicate accepts any message, which is how ReceiveNext takes the next one.
      if (entry.MatchFunc == null)
        return true;
      return entry.MatchFunc(msg);
    }

    // Creates a new wait entry object
    protected virtual WaitEntry NewWaitEntry(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch, object custom)
    {
      return new WaitEntry(waitEvent, matchFunc, exclusiveMatch);
    }

    /// <summary>
    /// Unsubscribes first, then cascades to the sender and, when it is a different object, to the
    /// receiver, and finally clears both fields.
    /// </summary>
    public void Detach(bool recursive = true)
    {
      if (_receiver != null)
      {
        _receiver.MessageReceived -= stream_MessageReceived;
      }
      if (recursive)
      {
        IDetachable detachable = _sender as IDetachable;
        if (detachable != null)
          detachable.Detach(true);
        if (_sender != _receiver)
        {
          detachable = _receiver as IDetachable;
          if (detachable != null)
            detachable.Detach(true);
        }
      }
      _receiver = null;
      _sender = null;
    }

    public void Dispose()
    {
      // The disposables are captured before Detach clears the fields; the receiver is skipped when
      // it is the same object as the sender so it is disposed once.
      IDisposable sender = _sender as IDisposable;
      IDisposable receiver = null;
      if (_sender != _receiver)
        receiver = _receiver as IDisposable;
      Detach(true);
      if (sender != null)
        sender.Dispose();
      if (receiver != null)
        receiver.Dispose();
    }
  }
}
