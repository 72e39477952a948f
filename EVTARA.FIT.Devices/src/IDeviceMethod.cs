using System;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Defines the common type of device methods (tasks). Please note that 
    /// the object must be an IInputMessageHandler as well. Device function methods
    /// will first request execution and wait for the result.  
    /// </summary>
    [Obsolete]
    public interface IDeviceMethod
    {
        /// <summary>
        /// Type of the message handled by this method. Must not change over the lifetime of
        /// the object, and must never be null.
        /// </summary>
        object MessageType { get; }

        /// <summary>
        /// True if this function is in the middle of execution (unless it always completes).
        /// </summary>
        bool IsExecuting { get; }
        
        /// <summary>
        /// Returns typeof(void) for commands, typeof(TReturn) for functions.
        /// </summary>
        Type ReturnType { get; }

        /// <summary>
        /// Returns parameter types, or empty array if no parameters. Never returns null and array members are never null.
        /// </summary>
        Type[] ParameterTypes { get; }
    }
}
