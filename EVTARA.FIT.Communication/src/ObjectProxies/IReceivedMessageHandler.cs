namespace EVTARA.FIT.Communication.ObjectProxies
{
    /// <summary>
    /// Handles the interface messages that carry one header.
    /// </summary>
    public interface IReceivedMessageHandler
    {
        /// <summary>The header of the messages this handler is for.</summary>
        string MessageHeader { get; }

        void OnMessageReceived(InterfaceMessage msg);
    }
}
