using System;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// A message processor that handles both directions: device messages coming from the
    /// device and interface messages going to it.
    /// </summary>
    [Obsolete]
    public interface IMessageProcessor : IDeviceMessageProcessor, IInterfaceMessageProcessor
    {
    }
}
