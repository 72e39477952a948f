using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A dictionary that only offers indexed access to the values
    /// </summary>
    [Serializable]
    public class DictionaryWrapper<K, V> : IIndexer<K, V>, IReadOnlyIndexer<K, V>, ISerializable
    {
        /// <summary>
        /// Holds the dictionary passed in, not a copy, so changes made through the original are
        /// seen here and the reverse.
        /// </summary>
        private IDictionary<K, V> m_dict;

        public DictionaryWrapper(IDictionary<K, V> dict)
        {
            m_dict = dict;
        }

        public DictionaryWrapper()
        {
            m_dict = new Dictionary<K, V>();
        }

        #region IIndexer<K, V> Members

        public V this[K index]
        {
            get
            {
                return m_dict[index];
            }
            set
            {
                m_dict[index] = value;
            }
        }

        #endregion

        public bool ContainsKey(K index)
        {
            return m_dict.ContainsKey(index);
        }

        public ICollection<K> Keys
        {
            get
            {
                return m_dict.Keys;
            }
        }


        #region ISerializable

        protected DictionaryWrapper(SerializationInfo info, StreamingContext context)
            : this()
        {
            // Serialization stores a concrete Dictionary, so a wrapper built over any other
            // IDictionary comes back over a Dictionary holding the same entries.
            m_dict = (Dictionary<K, V>)info.GetValue("dictionary", typeof(Dictionary<K, V>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Any other IDictionary is copied into a Dictionary<K, V>.
            info.AddValue("dictionary", m_dict as Dictionary<K, V> ?? new Dictionary<K, V>(m_dict));
        }

        #endregion
    }
}
