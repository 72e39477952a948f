namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// A stream that sends and receives messages of type T.
  /// </summary>
  public interface IMessageStream<T> : IMessageStream, ISendMessage<T>, IReceiveMessage<T>
  {
  }
}
