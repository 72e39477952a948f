namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// The message stream an ObjectHost is served over.
    /// </summary>
    public interface IObjectInterface : IMessageStream<InterfaceMessage>
    {
    }
}
