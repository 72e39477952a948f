using System;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Refines InputMessageHandler. A device event has no associated value.
    /// Event is raised when a message is received from the device.
    /// </summary>
    [Obsolete]
    public interface IDeviceEvent : IInputMessageHandler
    {
        /// <summary>
        /// Raised when message is received. Unfortunate to have the same event defined in the base class.
        /// </summary>
        event Action MessageReceived;
    }

    /// <summary>
    /// Refines InputMessageHandler. A device event has an associated value of type T.
    /// Event is raised when a message is received from the device.
    /// </summary>
    [Obsolete]
    public interface IDeviceEvent<T> : IInputMessageHandler
    {
        /// <summary>
        /// Raised when message is received. Unfortunate to have the same event defined in the base class.
        /// </summary>
        event Action<T> MessageReceived;
    }
}
