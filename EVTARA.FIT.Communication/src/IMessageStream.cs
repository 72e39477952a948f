using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication
{
    /// <summary>Provides base interface for QSMI obects so that TypedMessageStream can use it.</summary>
    public interface IMessageStream : IDisposable
    {
        /// <summary>Describes the connection, e.g. a port or address.</summary>
        string ConnectionString { get; }

        /// <summary>Opens the connection. Returns true if the stream is open.</summary>
        bool Open();

        /// <summary>Determines whether or not the stream is open.</summary>
        bool IsOpen { get; }

        /// <summary>Determines whether or not the stream has been disposed.</summary>
        bool IsDisposed { get; }

        /// <summary>Raised when the stream is disposed.</summary>
        event EventHandler Disposed;

        /// <summary>Identifies how we're connecting, e.g. if we're connected via TCP, UDP or whatever for preallocating buffers, etc.</summary>
        ConnectionType ConnectionType { get; }

        /// <summary>Allows implementations to store arbitrary data on IMessageStream objects easily enough. (controller specific)</summary>
        IDictionary<string, object> Properties { get; }
    }
}
