/*
 * Implements IDictionary with keys and values both held through WeakReference, so an entry stops
 * counting once its key, or its non-null value, has been garbage collected. Dead entries are
 * removed lazily. TryGetValue, and through it Add and ContainsKey, drops the single entry it hits,
 * as does the getter. Keys, Values and Count sweep the whole inner dictionary via
 * PruneAndRetrieveAll. Each entry is keyed by a WeakKey and stores a WeakKeyValuePair that holds
 * its own weak references to the key and the value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A class for creating a dictionary with weak references to keys.
    /// </summary>
    internal class WeakReferenceDictionary<K, V> : IDictionary<K, V>
        where K : class
        where V : class
    {
        #region Members & constructors

        /// <summary>
        /// Entries are keyed by a <see cref="WeakKey"/>, so distinct keys with equal hash codes keep
        /// their own entries.
        /// </summary>
        private Dictionary<WeakKey, WeakKeyValuePair<K, V>> _innerDict;
        /// <summary>
        /// Used for both hashing and equality of keys, and passed into every WeakKey so that stored
        /// keys and lookup keys compare the same way.
        /// </summary>
        private IEqualityComparer<K> _keyComparer;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReferenceDictionary&lt;K,V&gt;"/> class.
        /// </summary>
        public WeakReferenceDictionary()
            : this(EqualityComparer<K>.Default)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeakReferenceDictionary&lt;K,V&gt;"/> class.
        /// </summary>
        /// <param name="keyComparer">The key comparer.</param>
        public WeakReferenceDictionary(IEqualityComparer<K> keyComparer)
        {
            this._keyComparer = keyComparer;
            this._innerDict = new Dictionary<WeakKey, WeakKeyValuePair<K, V>>();
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Sweeps every entry, deleting the dead ones and returning the live pairs. This is the
        /// only path that removes entries whose key was collected, since such a WeakKey can no
        /// longer equal any lookup key.
        /// </summary>
        private List<WeakKeyValuePair<K, V>> PruneAndRetrieveAll()
        {
            List<WeakKeyValuePair<K, V>> list = new List<WeakKeyValuePair<K, V>>();
            // Iterates a ToList snapshot because removing from a Dictionary during foreach would
            // throw InvalidOperationException.
            foreach (KeyValuePair<WeakKey, WeakKeyValuePair<K, V>> kvp in _innerDict.ToList())
            {
                if (!kvp.Value.IsAlive)
                {
                    _innerDict.Remove(kvp.Key);
                }
                else
                {
                    list.Add(kvp.Value);
                }
            }

            return list;
        }

        #endregion

        #region IDictionary<K,V>

        public void Add(K key, V value)
        {
            // Only a live entry of an equal key makes the inner dictionary throw; TryGetValue drops
            // a dead one first.
            V dummy;
            this.TryGetValue(key, out dummy);
            this._innerDict.Add(new WeakKey(key, _keyComparer), new WeakKeyValuePair<K, V>(key, value));
        }

        public bool ContainsKey(K key)
        {
            V dummy;
            return this.TryGetValue(key, out dummy);
        }

        public ICollection<K> Keys
        {
            get 
            {
                // Returns an array copy of the live keys; later changes to the dictionary do not
                // show up in it.
                return PruneAndRetrieveAll().Select(kvp => kvp.Key).ToArray();
            }
        }

        public bool Remove(K key)
        {
            // Matches only while the stored key is still alive and equal to key. An entry whose
            // value was collected but whose key is alive is still removed, and the method returns
            // true.
            return this._innerDict.Remove(new WeakKey(key, _keyComparer));
        }

        public bool TryGetValue(K key, out V value)
        {
            WeakKey weakKey = new WeakKey(key, _keyComparer);
            WeakKeyValuePair<K, V> wkvp;
            if (this._innerDict.TryGetValue(weakKey, out wkvp))
            {
                // If the key is alive but the value was collected, the entry is dead. It is
                // dropped here and the lookup reports a miss.
                if (wkvp.IsAlive)
                {
                    value = wkvp.Value;
                    return true;
                }
                else
                {
                    this._innerDict.Remove(weakKey);
                }
            }

            // A miss leaves value as null, the default for the class-constrained V.
            value = null;
            return false;
        }

        public ICollection<V> Values
        {
            get 
            {
                return PruneAndRetrieveAll().Select(kvp => kvp.Value).ToArray();
            }
        }

        public V this[K key]
        {
            get
            {
                WeakKey weakKey = new WeakKey(key, _keyComparer);
                // call this._innerDict.Remove if the object has been garbage collected
                if (this._innerDict.ContainsKey(weakKey) && !this._innerDict[weakKey].IsAlive)
                {
                    this._innerDict.Remove(weakKey);
                }
                // Throws KeyNotFoundException for a missing key and also for a dead entry that was
                // just removed.
                return (this._innerDict[weakKey].Value);
            }
            set 
            {
                WeakKey weakKey = new WeakKey(key, _keyComparer);
                // Assigning to an existing entry of an equal key keeps the old key reference and
                // replaces only the value's weak reference.
                if (this._innerDict.ContainsKey(weakKey))
                {
                    // WeakKeyValuePair is a reference type, so setting its Value updates the
                    // stored entry in place. This also makes an entry whose value had been
                    // collected live again.
                    this._innerDict[weakKey].Value = value;
                }
                else
                {
                    this._innerDict.Add(weakKey, new WeakKeyValuePair<K, V>(key, value));
                }
            }
        }

        #endregion

        #region ICollection<KeyValuePair<K,V>>

        /// <summary>
        /// Adding, matching or removing by key/value pair is unsupported; use the key-based
        /// members.
        /// </summary>
        public void Add(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            this._innerDict.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            // Does not prune first, so an entry whose referents were collected is copied with a
            // null Key or Value.
            KeyValuePair<K, V>[] tempArray = this._innerDict.Select(kvp => new KeyValuePair<K, V>(kvp.Value.Key, kvp.Value.Value)).ToArray();
            Array.Copy(tempArray, 0, array, arrayIndex, tempArray.Length);
        }

        public int Count
        {
            get
            {
                // Counts only live entries, and in doing so prunes the dead ones, so reading Count
                // mutates the dictionary and takes time proportional to its size.
                return PruneAndRetrieveAll().Count;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<KeyValuePair<K,V>>, IEnumerable
        
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // Does not prune, so, as with CopyTo, a dead entry can surface with a null Key or
            // Value.
            return this._innerDict.Select(kvp => new KeyValuePair<K, V>(kvp.Value.Key, kvp.Value.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion

        #region WeakKey

        /// <summary>
        /// Holds a key weakly with the comparer's hash code of it. Two are equal when they are the
        /// same instance or the comparer finds both live keys equal, so a collected key matches
        /// nothing but its own entry.
        /// </summary>
        private class WeakKey
        {
            private WeakReference _keyRef;
            private int _hashCode;
            private IEqualityComparer<K> _keyComparer;

            public WeakKey(K key, IEqualityComparer<K> keyComparer)
            {
                this._keyRef = new WeakReference(key);
                // The hash is computed now, while the key is certainly alive, because the target
                // may later be collected and the hash must stay stable for the inner Dictionary.
                this._hashCode = keyComparer.GetHashCode(key);
                this._keyComparer = keyComparer;
            }

            public override int GetHashCode()
            {
                return this._hashCode;
            }

            public override bool Equals(object obj)
            {
                WeakKey other = obj as WeakKey;
                if (other == null)
                {
                    return false;
                }
                if (ReferenceEquals(this, other))
                {
                    return true;
                }
                // Target becomes null once its key is collected.
                K key = (K)this._keyRef.Target;
                K otherKey = (K)other._keyRef.Target;
                // Both keys must be live for a comparer match; a dead key therefore equals only
                // its own WeakKey instance, through the ReferenceEquals check above.
                return key != null && otherKey != null && this._keyComparer.Equals(key, otherKey);
            }
        }

        #endregion

        #region WeakKeyValuePair

        private class WeakKeyValuePair<TKey, TValue>
            where TKey : class
            where TValue : class
        {
            private WeakReference _keyRef;
            private WeakReference _valueRef;
            /// <summary>
            /// Distinguishes a stored null value, which is alive, from a value that was collected.
            /// For example, storing null sets _valueRef to null and _valueNull to true, so IsAlive
            /// depends on the key alone.
            /// </summary>
            private bool _valueNull;

            public WeakKeyValuePair(TKey key, TValue value)
            {
                this._keyRef = new WeakReference(key);
                this.Value = value;
            }

            public TKey Key
            {
                get { return (TKey)this._keyRef.Target; }
            }

            public TValue Value
            {
                get
                {
                    // Returns null both for a stored null and for a collected value; IsAlive tells
                    // the two apart.
                    return this._valueNull ? default(TValue) : (TValue)this._valueRef.Target;
                }
                set
                {
                    this._valueRef = value != null ? new WeakReference(value) : null;
                    this._valueNull = (value == null);
                }
            }

            public bool IsAlive
            {
                // Alive requires a live key and either a stored null or a live value.
                get { return this._keyRef.IsAlive && (this._valueNull || this._valueRef.IsAlive); }
            }
        }

        #endregion
    }

}
