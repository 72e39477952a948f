using System;
using System.Threading;

namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Coordinates message transmission and receiption in a single thread agnostic class
  /// </summary>
  /// <typeparam name="TMessage">The type of message being sent/received</typeparam>
  public interface IMessageSynchronizer<TMessage> : ISendMessage<TMessage>
  {
    /// <summary>
    /// Sends a message and block the thread until either a matching message is received 
    /// or the specified timeout has elapsed.
    /// </summary>
    /// <param name="message">The message to be sent</param>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    /// <returns>An object with a boolean flag indicating whether a time-out occurred, and a received message</returns>
    IReceivedMessage<TMessage> SendAndReceive(TMessage message, Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1 /* Infinite */);

    /// <summary>
    /// Sends a message and block the thread until either a matching message is received 
    /// or the specified timeout has elapsed.
    /// </summary>
    /// <param name="message">The message to be sent</param>
    /// <param name="timeout">Timeout in ms, or -1 to wait indefinitely</param>
    /// <returns>An object with a boolean flag indicating whether a time-out occurred, and a received message</returns>
    IReceivedMessage<TMessage> SendAndReceive(TMessage message, Func<TMessage, bool> matchFunc, int timeout);

    /// <summary>
    /// Thread-safe method to receive a specified message
    /// </summary>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, bool exclusiveMatch = false, int timeout = -1 /* Infinite */);

    /// <summary>
    /// Thread-safe method to receive a message. 
    /// When there are multiple threads waiting for messages,  readers will be queued and notified in the order in which they arrive (First in first out order).
    /// If there are no readers waiting, incoming messages are discarded.
    /// </summary>
    IReceivedMessage<TMessage> Receive(Func<TMessage, bool> matchFunc, int timeout);

    /// <summary>
    /// Thread-safe method to receive the next message. 
    /// When there are multiple threads waiting for messages,  readers will be queued and notified in the order in which they arrive (First in first out order).
    /// If there are no readers waiting, incoming messages are discarded.
    /// </summary>
    /// <param name="timeout">Timeout in ms, or -1 (default) to wait indefinitely</param>
    IReceivedMessage<TMessage> ReceiveNext(int timeout = -1 /* Infinite */);

    /// <summary>
    /// Setting this handle will cause all waiting readers to be aborted immediately
    /// </summary>
    EventWaitHandle AbortAllWaitHandle { get; set; }
  }
}
