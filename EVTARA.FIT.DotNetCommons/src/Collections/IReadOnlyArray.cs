using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An interface exposing read-only access to an Array of values.
    /// </summary>
    public interface IReadOnlyArray<T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the length of the immutable array
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Returns the value in the array at the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        T this[int index] { get; }

        /// <summary>
        /// Checks if the elements in the array can be considered immutable.  (Elements may
        /// be considered immutable if they are value types and they cannot be changed from outside
        /// via assignment to the elements of this container).
        /// </summary>
        bool IsFixedLength { get; }
    }
}
