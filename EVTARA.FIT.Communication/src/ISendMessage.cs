namespace EVTARA.FIT.Communication
{
  /// <summary>
  /// Something messages of type T can be sent to.
  /// </summary>
  public interface ISendMessage<T>
  {
    /// <summary>Sends a message.</summary>
    void Send(T msg);
  }
}
