using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A named store of serializable values that persists between runs. The values are kept in
    /// a file named after the store in the user's isolated storage; they are read when the store
    /// is created and written by Save().
    /// </summary>
    public class SimpleStorage
    {
        private string _name;
        private Dictionary<string, object> _values;

        public SimpleStorage(string name)
        {
            _name = name;
            _values = new Dictionary<string, object>();

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (store.FileExists(FileName))
                {
                    try
                    {
                        using (Stream file = new IsolatedStorageFileStream(FileName, FileMode.Open, FileAccess.Read, store))
                        {
                            _values = (Dictionary<string, object>)new BinaryFormatter().Deserialize(file);
                        }
                    }
                    catch (Exception)
                    {
                        // an unreadable store starts empty and is overwritten by the next Save
                    }
                }
            }
        }

        private string FileName
        {
            get { return _name + ".simplestorage"; }
        }

        /// <summary>
        /// Gets/Sets a stored value; a key never set gives null.
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
            set { _values[key] = value; }
        }

        /// <summary>
        /// Writes all values to the store.
        /// </summary>
        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (Stream file = new IsolatedStorageFileStream(FileName, FileMode.Create, FileAccess.Write, store))
            {
                new BinaryFormatter().Serialize(file, _values);
            }
        }
    }
}
