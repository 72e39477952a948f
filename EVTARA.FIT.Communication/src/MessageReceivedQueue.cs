/*
 * Buffers every message raised by a receiver's MessageReceived event in a FIFO queue, so a
 * consumer can pull them one at a time with ReceiveNext, blocking until one is available or the
 * timeout passes. A manual-reset event stays signaled while the queue holds items and is reset,
 * under the same lock used for enqueueing, when the last item is taken. Detach unsubscribes from
 * the receiver and, when recursive, detaches the receiver too.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Thread-safe queue for incoming messages
  /// </summary>
  public class MessageReceivedQueue<TMessage> : IDetachable
  {
    private IReceiveMessage<TMessage> _receiver;
    private Queue<TMessage> _queue;
    private object _lock;
    private ManualResetEvent _waitHandle;

    // Constructor
    public MessageReceivedQueue(IReceiveMessage<TMessage> receiver)
    {
      _queue = new Queue<TMessage>();
      _lock = new object();
      _waitHandle = new ManualResetEvent(false);

      _receiver = receiver;
      _receiver.MessageReceived += new EventHandler<TMessage>(receiver_MessageReceived);
    }

    public void Detach(bool recursive = true)
    {
      if (_receiver != null)
      {
        IDetachable detachable = _receiver as IDetachable;
        _receiver.MessageReceived -= receiver_MessageReceived;
        _receiver = null;
        if (detachable != null && recursive)
          detachable.Detach(true);
      }
    }

    public IReceivedMessage<TMessage> ReceiveNext(int timeout = -1 /* Infinite */)
    {
      bool timedOut = true;
      var value = default(TMessage);
      // The event stays set while items remain, so this returns at once for queued messages; the
      // Count check covers another reader emptying the queue between the wait and the lock, in
      // which case the result reports a timeout with a default message.
      if (_waitHandle.WaitOne(timeout))
      {
        lock (_lock)
        {
          if (_queue.Count > 0)
          {
            timedOut = false;
            value = _queue.Dequeue();
            if (_queue.Count == 0)
              _waitHandle.Reset();
          }
        }
      }
      return new ReceivedMessage<TMessage>(value, timedOut);
    }

    void receiver_MessageReceived(object sender, TMessage e)
    {
      OnMessageReceived(e);
    }

    private void OnMessageReceived(TMessage msg)
    {
      lock (_lock)
      {
        _queue.Enqueue(msg);
        _waitHandle.Set();
      }
    }
  }
}
