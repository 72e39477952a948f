using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Communication.Discovery
{
    /// <summary>
    /// Finds items of type T and tells when they arrive or go away.
    /// </summary>
    public interface IDiscovery<T>
    {
        /// <summary>Returns the items available now.</summary>
        IEnumerable<T> GetAvailableItems();

        /// <summary>Raised when an item becomes available.</summary>
        event EventHandler<T> ItemArrived;

        /// <summary>Raised when an item is no longer available.</summary>
        event EventHandler<T> ItemRemoved;
    }
}
