/*
 * Holds a header and an optional payload; only this class and subclasses can reassign them after
 * construction.
 */
namespace EVTARA.FIT.Communication
{
  public class Message<THeader, TPayload> : IMessage<THeader, TPayload>
  {
    public Message(THeader header, TPayload payload)
    {
      Header = header;
      Payload = payload;
    }

    /// <summary>
    /// Payload keeps its type's default value when only a header is given.
    /// </summary>
    public Message(THeader header)
    {
      Header = header;
    }

    public THeader Header { get; protected set; }
    public TPayload Payload { get; protected set; }
  }
}
