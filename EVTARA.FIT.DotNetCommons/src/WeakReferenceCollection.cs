using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A collection of objects held by weak references: it does not keep its items alive, and
    /// enumerating it yields only the items not yet collected.
    /// </summary>
    public class WeakReferenceCollection<T> : IEnumerable<T> where T : class
    {
        private List<WeakReference> _items = new List<WeakReference>();

        public void Add(T item)
        {
            _items.RemoveAll(wr => !wr.IsAlive);
            _items.Add(new WeakReference(item));
        }

        /// <summary>
        /// Removes the first reference to the item; returns false if it is not in the collection.
        /// </summary>
        public bool Remove(T item)
        {
            int ix = _items.FindIndex(wr => ReferenceEquals(wr.Target, item));
            if (ix < 0)
                return false;

            _items.RemoveAt(ix);
            return true;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // enumerates a copy, so the caller may add or remove items while enumerating
            foreach (WeakReference wr in _items.ToArray())
            {
                T target = wr.Target as T;
                if (target != null)
                    yield return target;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
