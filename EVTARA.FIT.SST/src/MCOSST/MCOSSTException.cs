/*
 * Exception type for MCOSST errors; ObjectMap wraps other failures from top-level calls in it,
 * keeping the original as the inner exception.
 */
using System;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Exceptions related to MCOSST Serializer.
    /// </summary>
    public class MCOSSTException : Exception
    {
        public MCOSSTException(string message, System.Exception cause) : base(message, cause) {}
        public MCOSSTException(string message) : base(message) {}
        public MCOSSTException() { }
    }
}
