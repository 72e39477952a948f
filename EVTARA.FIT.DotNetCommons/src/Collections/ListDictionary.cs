/*
 * Maps each key to a list of values, built on a Dictionary of lists. Reading the indexer creates
 * and stores an empty list for a key that has none, so values can be appended with
 * dict[key].Add(v). ItemCount and Items read without adding entries. The other dictionary members
 * forward to the inner Dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class ListDictionary<K, V> : IDictionary<K, IList<V>>
    {
        private Dictionary<K, IList<V>> _dict;

        public ListDictionary()
            : this(0, null)
        { }

        public ListDictionary(int capacity, IEqualityComparer<K> comparer)
        {
            // A capacity of 0 and a null comparer give a Dictionary using the default equality
            // comparer of K.
            _dict = new Dictionary<K, IList<V>>(capacity, comparer);
        }

        public int ItemCount(K key)
        {
            // A missing key counts as 0 items and, unlike the indexer, adds no entry.
            return _dict.ContainsKey(key) ? _dict[key].Count : 0;
        }

        public IEnumerable<V> Items(K key)
        {
            // A missing key yields an empty sequence without creating an entry; for a present key
            // the stored list itself is returned, so it reflects later changes to that list.
            return _dict.ContainsKey(key) ? _dict[key] : Enumerable.Empty<V>();
        }

        #region IDictionary<K,List<V>> Members

        public void Add(K key, IList<V> value)
        {
            // Dictionary.Add throws on a key that is already present; use the indexer setter to
            // replace a list.
            _dict.Add(key, value);
        }

        public bool ContainsKey(K key)
        {
            return _dict.ContainsKey(key);
        }

        public ICollection<K> Keys
        {
            get { return _dict.Keys; }
        }

        public bool Remove(K key)
        {
            return _dict.Remove(key);
        }

        public bool TryGetValue(K key, out IList<V> value)
        {
            return _dict.TryGetValue(key, out value);
        }

        public ICollection<IList<V>> Values
        {
            get { return _dict.Values; }
        }

        public IList<V> this[K key]
        {
            get
            {
                // A missing key and a key stored with a null list are handled alike: a new empty
                // List<V> is stored and returned. So reading this indexer can change Count and
                // Keys.
                IList<V> list = null;
                if (_dict.ContainsKey(key))
                    list = _dict[key];
                if (list == null)
                {
                    list = new List<V>();
                    _dict[key] = list;
                }
                return list;
            }
            set
            {
                // A null list may be stored here; the next read through the getter replaces it
                // with an empty list.
                _dict[key] = value;
            }
        }

        #endregion

        #region ICollection<KeyValuePair<K,List<V>>> Members

        public void Add(KeyValuePair<K, IList<V>> item)
        {
            ((ICollection<KeyValuePair<K, IList<V>>>)_dict).Add(item);
        }

        public void Clear()
        {
            _dict.Clear();
        }

        public bool Contains(KeyValuePair<K, IList<V>> item)
        {
            return _dict.Contains(item);
        }

        public void CopyTo(KeyValuePair<K, IList<V>>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<K, IList<V>>>)_dict).CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _dict.Count; }
        }

        public bool IsReadOnly
        {
            // The inner Dictionary is always writable, so this reports false without asking it.
            get { return false; }
        }

        public bool Remove(KeyValuePair<K, IList<V>> item)
        {
            return ((ICollection<KeyValuePair<K, IList<V>>>)_dict).Remove(item);
        }

        #endregion

        #region IEnumerable<KeyValuePair<K,List<V>>> Members

        public IEnumerator<KeyValuePair<K, IList<V>>> GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dict.GetEnumerator();
        }

        #endregion
    }
}
