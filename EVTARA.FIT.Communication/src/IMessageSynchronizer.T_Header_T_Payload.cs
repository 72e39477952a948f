using System;

namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Adds header based matching for messages that carry a header and a payload.
  /// </summary>
  public interface IMessageSynchronizer<TMessage, THeader, TPayload> : IMessageSynchronizer<TMessage>
    where TMessage : IMessage<THeader, TPayload>
  {
    /// <summary>
    /// Sends a message and block the thread until either a matching message is received 
    /// or the specified timeout has elapsed.
    /// </summary>
    /// <param name="message">The message to be sent</param>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    /// <returns>An object with a boolean flag indicating whether a time-out occurred, and a received message</returns>
    IReceivedMessage<TMessage> SendAndReceive(TMessage message, Func<THeader, bool> headerMatchFunc, bool exclusiveMatch = false, int timeout = -1 /* Infinite */);

    /// <summary>
    /// Sends a message and block the thread until either a matching message is received 
    /// or the specified timeout has elapsed.
    /// </summary>
    /// <param name="message">The message to be sent</param>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    /// <returns>An object with a boolean flag indicating whether a time-out occurred, and a received message</returns>
    IReceivedMessage<TMessage> SendAndReceive(TMessage message, bool exclusiveMatch = false, int timeout = -1 /* Infinite */);

    /// <summary>
    /// Thread-safe method to receive a specified message
    /// </summary>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    IReceivedMessage<TMessage> Receive(THeader headerToMatch, bool exclusiveMatch = false, int timeout = -1 /* Infinite */);
  }
}
