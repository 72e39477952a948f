namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// The result of waiting for a message.
  /// </summary>
  public interface IReceivedMessage<T>
  {
    /// <summary>
    /// The message received. When TimedOut is true it is usually the default value, but a message
    /// assigned just as the wait timed out is still kept here.
    /// </summary>
    T Message { get; }

    /// <summary>True when no message came before the timeout.</summary>
    bool TimedOut { get; }
  }
}
