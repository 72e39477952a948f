/*
 * Copies the given items into a private array once, at construction, and exposes them only through
 * Length, an indexer and enumeration, so later changes to the source sequence do not reach this
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    [Serializable]
    public class ImmutableArray<T> : IImmutableArray<T>
    {
        private T[] _array;

        public ImmutableArray(IEnumerable<T> items)
        {
            // ToArray copies the elements, so the source can change or be discarded afterwards; a
            // null items argument throws.
            _array = items.ToArray();
        }

        public int Length
        {
            get { return _array.Length; }
        }

        public T this[int index]
        {
            get { return _array[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_array).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)_array).GetEnumerator();
        }
    }
}
