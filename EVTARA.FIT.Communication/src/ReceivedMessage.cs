/*
 * Fixed result of a receive attempt: the message (or a default) and whether the wait timed out.
 */
namespace EVTARA.FIT.Communication
{
  public class ReceivedMessage<T> : IReceivedMessage<T>
  {
    public ReceivedMessage(T value, bool timedOut)
    {
      Message = value;
      TimedOut = timedOut;
    }

    public T Message { get; private set; }
    public bool TimedOut { get; private set; }
  }
}
