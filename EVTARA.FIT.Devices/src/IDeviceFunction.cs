using System;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Represents an unparameterized device function. 
    /// </summary>
    [Obsolete]
    public interface IDeviceFunction<T> : IDeviceMethod, IInputMessageHandler
    {
        /// <summary>
        /// Executes the command without returning a result.
        /// </summary>
        void Execute();

        /// <summary>
        /// Execute command with a return value of type T.
        /// <returns>True if return value was set.</returns>
        bool ExecuteAndWait(WaitTimeOut timeOut, out T returnValue);

        /// <summary>
        /// Returns the value provided by the device when Execute() was called.
        /// </summary>
        T LastReturnedValue { get; }
    }

    /// <summary>
    /// Represents a typed parameter accepting device function.
    /// </summary>
    [Obsolete]
    public interface IDeviceFunction<TReturn, TParam> : IDeviceMethod, IInputMessageHandler
    {
        /// <summary>
        /// Executes the command on the device withou retuning a result.
        /// </summary>
        void Execute(TParam param);

        /// <summary>
        /// Executes the command on the device and blocks for a result.
        /// </summary>
        bool ExecuteAndWait(WaitTimeOut timeOut, out TReturn returnValue, TParam param);

        /// <summary>
        /// Returns the value provided by the device when Execute() was called.
        /// </summary>
        TReturn LastReturnedValue { get; }
    }
}
