using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// An unordered collection holding each item at most once. Add, Remove and Clear are virtual
    /// so derived sets (ObservableSet) can react to changes.
    /// </summary>
    public class Set<T> : ICollection<T>
    {
        /// <summary>
        /// The items of the set are the keys of this dictionary.
        /// </summary>
        protected Dictionary<T, object> _dict;

        public Set()
        {
            _dict = new Dictionary<T, object>();
        }

        /// <summary>
        /// Adds the item; returns false if it was already in the set.
        /// </summary>
        public virtual bool Add(T item)
        {
            if (_dict.ContainsKey(item))
                return false;

            _dict.Add(item, null);
            return true;
        }

        /// <summary>
        /// Removes the item; returns false if it was not in the set.
        /// </summary>
        public virtual bool Remove(T item)
        {
            return _dict.Remove(item);
        }

        public virtual void Clear()
        {
            _dict.Clear();
        }

        public bool Contains(T item)
        {
            return _dict.ContainsKey(item);
        }

        public int Count
        {
            get { return _dict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _dict.Keys.CopyTo(array, arrayIndex);
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _dict.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
