/*
 * Extends the base synchronizer so waiters can match replies by header, either with a predicate
 * over the header or by equality with a given header under a pluggable comparer
 * (EqualityComparer<THeader>.Default when none is given). Header-equality requests pass the header
 * to DoSendAndWait as its custom argument; the overridden NewWaitEntry turns that into a
 * WaitEntryEx, and the overridden IsMatch compares headers for those entries while leaving all
 * other entries to the base predicate check.
 */
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.Threading;

namespace EVTARA.FIT.Communication
{
  public class MessageSynchronizer<TMessage, THeader, TPayload> 
    : MessageSynchronizer<TMessage>, 
      IMessageSynchronizer<TMessage, THeader, TPayload>
    where TMessage : IMessage<THeader, TPayload>
  {
    private IEqualityComparer<THeader> _headerEqComp;

    public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver, IEqualityComparer<THeader> headerEqComp)
      : base(sender, receiver)
    {
      _headerEqComp = headerEqComp;
    }

    public MessageSynchronizer(IMessageStream<TMessage> stream, IEqualityComparer<THeader> headerEqComp)
      : base(stream)
    {
      _headerEqComp = headerEqComp;
    }

    public MessageSynchronizer(ISendMessage<TMessage> sender, IReceiveMessage<TMessage> receiver)
      : this(sender, receiver, EqualityComparer<THeader>.Default)
    {
    }

    public MessageSynchronizer(IMessageStream<TMessage> stream)
      : this(stream, EqualityComparer<THeader>.Default)
    {
    }

    public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, Func<THeader, bool> headerMatchFunc, bool exclusiveMatch = false, int timeout = -1)
    {
      Func<TMessage, bool> matchFunc = null;
      // The header predicate is wrapped into a message predicate; a null predicate leaves
      // matchFunc null, which matches any message.
      if (headerMatchFunc != null)
        matchFunc = (TMessage m) => headerMatchFunc(m.Header);
      return DoSendAndWait(msg, matchFunc, exclusiveMatch, timeout, true, null);
    }

    public IReceivedMessage<TMessage> SendAndReceive(TMessage msg, bool exclusiveMatch = false, int timeout = -1)
    {
      // Waits for a reply whose header equals the sent message's header under _headerEqComp.
      return DoSendAndWait(msg, null, exclusiveMatch, timeout, true, msg.Header);
    }

    public IReceivedMessage<TMessage> Receive(THeader headerToMatch, bool exclusiveMatch = false, int timeout = -1)
    {
      // Nothing is sent when the send flag is false, so the default message is never used.
      return DoSendAndWait(default(TMessage), null, exclusiveMatch, timeout, false, headerToMatch);
    }

    private class WaitEntryEx : WaitEntry
    {
      public WaitEntryEx(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch)
        : base(waitEvent, matchFunc, exclusiveMatch)
      {
      }
      public WaitEntryEx(EventWaitHandle waitEvent, THeader header, bool exclusiveMatch)
        : base(waitEvent, null, exclusiveMatch)
      {
        HeaderToMatch = header;
      }

      public THeader HeaderToMatch { get; private set; }
    }

    protected override bool IsMatch(TMessage msg, WaitEntry entry)
    {
      // Only entries built from a header are WaitEntryEx; predicate-based entries fall through to
      // the base check.
      var entryEx = entry as WaitEntryEx;
      if (entryEx != null)
        return _headerEqComp.Equals(msg.Header, entryEx.HeaderToMatch);
      return base.IsMatch(msg, entry);
    }

    protected override WaitEntry NewWaitEntry(EventWaitHandle waitEvent, Func<TMessage, bool> matchFunc, bool exclusiveMatch, object custom)
    {
      // A null header makes custom null, so it falls back to a plain WaitEntry whose null
      // matchFunc accepts any message.
      if (custom != null && custom is THeader)
        return new WaitEntryEx(waitEvent, (THeader)custom, exclusiveMatch);
      return new WaitEntry(waitEvent, matchFunc, exclusiveMatch);
    }
  }
}
