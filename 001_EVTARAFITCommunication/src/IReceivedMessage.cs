namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// The result of waiting for a message.
  /// </summary>
  public interface IReceivedMessage<T>
  {
    /// <summary>The message received; the default value when TimedOut is true.</summary>
    T Message { get; }

    /// <summary>True when no message came before the timeout.</summary>
    bool TimedOut { get; }
  }
}
