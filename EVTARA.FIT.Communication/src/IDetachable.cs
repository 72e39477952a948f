using System;
using System.Linq;

using EVTARA.FIT.Communication;

namespace EVTARA.FIT.Communication
{
    /// <summary>Declares the interface to be used for detaching event handlers and the like.
    /// NOTE: This interface should NOT be confused with IDisposable as its purpose is different from that
    /// interface. There is no dispose function for disconnecting event handlers. But to dispose that stream, call Dispose, which
    /// will separate the stream *and* dispose of its resources.</summary>
    public interface IDetachable
    {
        /// <summary>Removes internal handlers from inner stream/objects so that 'this' instance becomes a simple
        /// pass-through... or just to disconnect them from system operation for a short while.</summary>
        /// <param name="recursive">If true, instructs implementor to detach their inner object (if it supports 
        /// IDetachable). Default value is true.</param>
        void Detach(bool recursive = true);
    }
}
