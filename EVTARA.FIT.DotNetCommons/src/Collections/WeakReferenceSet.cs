using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A set of objects held by weak references, so being in the set does not keep an object
    /// alive. Membership is object identity; collected objects drop out of the set.
    /// </summary>
    public class WeakReferenceSet<T> where T : class
    {
        private List<WeakReference> _items = new List<WeakReference>();

        /// <summary>
        /// Adds the item; returns false if it is already in the set.
        /// </summary>
        public bool Add(T item)
        {
            if (IndexOf(item) >= 0)
                return false;

            _items.Add(new WeakReference(item));
            return true;
        }

        /// <summary>
        /// Removes the item; returns false if it was not in the set.
        /// </summary>
        public bool Remove(T item)
        {
            int ix = IndexOf(item);
            if (ix < 0)
                return false;

            _items.RemoveAt(ix);
            return true;
        }

        /// <summary>
        /// Finds the item by identity, dropping entries whose object has been collected.
        /// </summary>
        private int IndexOf(T item)
        {
            _items.RemoveAll(wr => !wr.IsAlive);
            return _items.FindIndex(wr => ReferenceEquals(wr.Target, item));
        }
    }
}
