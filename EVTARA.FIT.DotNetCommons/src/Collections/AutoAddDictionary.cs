using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Dictionary whose indexer getter creates and stores a value for a missing key. The value
    /// comes either from a constructor of V, picked by the runtime types of the given arguments, or
    /// from a supplied delegate.
    /// </summary>
    [Serializable]
    public class AutoAddDictionary<K, V> : IDictionary<K, V>
    {
        // Simply forward all methods to the internal dictionary instance
        private IDictionary<K, V> _dictionary;
        private object[] _ctrArgs = null;
        private System.Reflection.ConstructorInfo _ctrInfo;
        private Func<V> _newValueProvider;
        /// <summary>
        /// A null array selects V's parameterless constructor. The same argument objects are passed
        /// to every value created, so reference-type arguments end up shared by all of them.
        /// </summary>
        public AutoAddDictionary(params object[] constructorArgs)
        {
            _dictionary = new Dictionary<K, V>();
            Type[] ctrArgTypes = Type.EmptyTypes;
            if (constructorArgs != null)
            {
                _ctrArgs = constructorArgs;
                ctrArgTypes = new Type[constructorArgs.Length];
                for (var i = 0; i < ctrArgTypes.Length; i++)
                {
                    // A null element has no runtime type to match a constructor parameter against,
                    // so it is rejected.
                    if (constructorArgs[i] == null)
                        throw new ArgumentNullException("None of the array elements can be null.");
                    ctrArgTypes[i] = constructorArgs[i].GetType();
                }
            }
            _ctrInfo = typeof(V).GetConstructor(ctrArgTypes);
            // Failing here at construction is better than failing on the first missing-key lookup.
            if (_ctrInfo == null)
                throw new Exception("The given type does not have the right constructor.");
        }

        /// <summary>
        /// Using lambda provide a new V as required
        /// Ex. () => { return new V(...);}
        /// an use any constructor.
        /// </summary>
        /// <param name="newValueProvider"></param>
        public AutoAddDictionary(Func<V> newValueProvider, IEqualityComparer<K> keyComparer = null)
        {
            if (newValueProvider == null)
                throw new ArgumentNullException("newValueProvider");
            if (keyComparer != null)
                _dictionary = new Dictionary<K, V>(keyComparer);
            else 
                _dictionary = new Dictionary<K, V>();
            _newValueProvider = newValueProvider;
        }

        #region IDictionary<K,V> Members

        public void Add(K key, V value)
        {
            _dictionary.Add(key, value);
        }

        public bool ContainsKey(K key)
        {
            return _dictionary.ContainsKey(key);
        }

        public ICollection<K> Keys
        {
            get { return _dictionary.Keys; }
        }

        public bool Remove(K key)
        {
            return _dictionary.Remove(key);
        }

        public bool TryGetValue(K key, out V value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public ICollection<V> Values
        {
            get { return _dictionary.Values; }
        }

        public V this[K key]
        {
            get
            {
                // Reading a missing key adds an entry, so a plain read changes Count and what is
                // enumerated. TryGetValue and ContainsKey never create entries.
                if (!_dictionary.ContainsKey(key))
                {
                    // Create a new default instance. Since the dictionary does not know
                    // much about V, this is as good as we can get when it comes 
                    // to instantiating a default instance.
                    if (_ctrInfo != null)
                        _dictionary[key] = (V)_ctrInfo.Invoke(_ctrArgs);
                    else
                        _dictionary[key] = _newValueProvider();
                }
                return _dictionary[key];
            }
            set { _dictionary[key] = value; }
        }

        #endregion

        #region ICollection<KeyValuePair<K,V>> Members

        public void Add(KeyValuePair<K, V> item)
        {
            _dictionary.Add(item);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            return _dictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            _dictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return _dictionary.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            return _dictionary.Remove(item);
        }

        /// <summary>
        /// Remember: This enumerator does NOT enumerate every possible default value.
        /// This enumerator will enumerate only those elements initialized.
        /// A better implementation of this class would create a proxy dictionary where
        /// new entries are added to reflect what we already have in our dictionary. Not having
        /// such model was a design choice for simplicity.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        #endregion

        #region ISerializable Support
        /// <summary>
        /// Reads back only the wrapped dictionary, under the same name that GetObjectData writes.
        /// </summary>
        protected AutoAddDictionary(SerializationInfo info, StreamingContext context)
        {
            _dictionary = (IDictionary<K, V>)info.GetValue("_dictionary", typeof(IDictionary<K,V>));
        }

        /// <summary>
        /// The key "_dictionary" must match the one read in the serialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_dictionary", _dictionary);
        }
        #endregion
    }
}
