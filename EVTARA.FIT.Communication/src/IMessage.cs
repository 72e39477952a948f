namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// A message made of a header and a payload.
  /// </summary>
  public interface IMessage<THeader, TPayload>
  {
    THeader Header { get; }
    TPayload Payload { get; }
  }
}
