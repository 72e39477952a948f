using System;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Provides a simple interface for an object that wraps another object
    /// </summary>
    public interface IWrapper<T>
    {
        /// <summary>
        /// Implementors should raise this event when the wrapped item changes in any way
        /// </summary>
        event EventHandler ItemChanged;

        /// <summary>
        /// Gets/Sets the wrapped item
        /// </summary>
        T Item { get; set; }
    }
}
