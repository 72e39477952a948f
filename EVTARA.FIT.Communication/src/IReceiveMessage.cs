using System;

namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Something that raises the messages of type T it receives.
  /// </summary>
  public interface IReceiveMessage<T>
  {
    /// <summary>Raised for each message received.</summary>
    event EventHandler<T> MessageReceived;
  }
}
