using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An interface exposing an Immutable Generic array of values.
    /// (Array entries cannot be changed, but the values inside them can if they are mutable).
    /// </summary>
    public interface IImmutableArray<T> : IEnumerable<T>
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
    }
}
