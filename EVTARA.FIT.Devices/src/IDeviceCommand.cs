using System;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Represents an unparameterized, fire and forget type device command.
    /// </summary>
    [Obsolete]
    public interface IDeviceCommand : IDeviceMethod
    {
        /// <summary>
        /// Sends the command without waiting for any result.
        /// </summary>
        void Execute();
    }

    /// <summary>
    /// Represents a typed parameter type fire and forget type device command.
    /// </summary>
    [Obsolete]
    public interface IDeviceCommand<T> : IDeviceMethod
    {
        /// <summary>
        /// Sends the command with its parameter without waiting for any result.
        /// </summary>
        void Execute(T param);
    }
}
