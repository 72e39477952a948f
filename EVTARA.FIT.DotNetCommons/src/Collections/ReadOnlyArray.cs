/*
 * Read-only indexed view over a sequence. When a fixed length is asked for, or the source is not a
 * list, the items are copied into an array. Otherwise the given list is held by reference, so
 * Length, the indexer and enumeration follow changes made to it later. IsFixedLength reports which
 * of the two cases applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ReadOnlyArray<T> : IReadOnlyArray<T>
    {
        private IList<T> _list;
        private T[] _array;
        private bool _isFixedLength;

        public ReadOnlyArray(IEnumerable<T> items, bool isFixedLength)
        {
            // A source that is an IList<T> is kept by reference; any other sequence falls through
            // to the copy, and the flag is forced to true so IsFixedLength reports the copy.
            if (!isFixedLength)
            {
                _list = items as IList<T>;
                if (_list == null)
                {
                    _array = items as T[];
                    if (_array == null)
                        isFixedLength = true;
                }
            }
            if (isFixedLength)
                _array = items.ToArray();
            _isFixedLength = isFixedLength;
        }

        public int Length
        {
            get
            {
                return _list != null ? _list.Count : _array.Length;
            }
        }

        public T this[int index]
        {
            get
            {
                // The check gives ArgumentOutOfRangeException from both backings, including a list
                // whose length has since shrunk.
                if (index < 0 || index > Length - 1)
                    throw new ArgumentOutOfRangeException("index");
                
                return _list != null ? _list[index] : _array[index];
            }
        }

        public bool IsFixedLength { get { return _isFixedLength; } }

        public IEnumerator<T> GetEnumerator()
        {
            return _list != null ? _list.GetEnumerator() : ((IEnumerable<T>)_array).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
