using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A concrete implementation of IPropertyBag
    /// </summary>
    [Serializable]
    public class PropertyBag : IPropertyBag, ISerializable
    {
        /// <summary>
        /// Holds the dictionary passed in, not a copy. Its key comparer decides whether names
        /// ignore case.
        /// </summary>
        private IDictionary<string, object> _innerDict;
        private static readonly Version CurVersion = new Version("1.0");
        /// <summary>
        /// Read back on deserialization; writing always stores CurVersion rather than this field.
        /// </summary>
        private Version version = CurVersion;

        /// <summary>
        /// Creates a new instance of PropertyBag
        /// </summary>
        /// <param name="innerDictionary">The dictionary (or any object that takes string as a key) to store the collection in.</param>
        public PropertyBag(IDictionary<string, object> innerDictionary)
        {
            _innerDict = innerDictionary;
        }

        /// <summary>
        /// Creates a new instance of PropertyBag.
        /// Automatically creates a Dictionary to hold all the properties.
        /// </summary>
        public PropertyBag()
            : this(new Dictionary<string, object>(new CaseInsensitiveStringComp()))
        {

        }

        /// <summary>
        /// Serializable so the default dictionary, which holds this comparer, can be serialized
        /// with the bag.
        /// </summary>
        [Serializable]
        private class CaseInsensitiveStringComp : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                // Null equals only null; non-null names compare case-insensitively using the
                // invariant culture, so "Width" and "WIDTH" match.
                if (x == null && y != null) return false;
                if (x != null && y == null) return false;
                if (x == null && y == null) return true;
                return x.ToLowerInvariant() == y.ToLowerInvariant();
            }

            public int GetHashCode(string obj)
            {
                int retVal = 0;
                if (obj != null)
                {
                    // Hashes the lowercase form so names that Equals treats as equal get the same
                    // hash; null hashes to 0.
                    retVal = obj.ToLowerInvariant().GetHashCode();
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets an IEnumerable of all property names in the bag
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            get
            {
                // Returns a snapshot array, so later changes to the bag do not change the result
                // and the caller cannot change the keys.
                string[] retval = new string[_innerDict.Keys.Count];
                _innerDict.Keys.CopyTo(retval, 0);
                return retval;
            }
        }

        /// <summary>
        /// Gets the number of properties currently stored in PropertyBag
        /// </summary>
        public int PropertyCount
        {
            get
            {
                return _innerDict.Count;
            }
        }

        /// <summary>
        /// Indicates whether the PropertyBag contains the specified property
        /// </summary>
        /// <param name="propertyName">The name of the property to test</param>
        /// <returns>Whether the PropertyBag contains the specified property</returns>
        public bool HasProperty(string propertyName)
        {
            return _innerDict.ContainsKey(propertyName);
        }

        /// <summary>
        /// Gets the property specified by the given name
        /// </summary>
        /// <param name="propertyName">The name of the property to get</param>
        /// <returns>The property specified, or null</returns>
        public object Get(string propertyName)
        {
            // A stored null and a missing name both give null here; use HasProperty to tell them
            // apart.
            if (_innerDict.ContainsKey(propertyName))
                return _innerDict[propertyName];
            else
                return null;
        }

        /// <summary>
        /// Sets the property specified by the given name
        /// </summary>
        /// <param name="propertyName">The name of the property to set</param>
        /// <param name="value">The value to set the property to</param>
        public void Set(string propertyName, object value)
        {
            _innerDict[propertyName] = value;
        }

        /// <summary>
        /// Removes the property specified
        /// </summary>
        /// <param name="propertyName">The name of the property to remove</param>
        public void Remove(string propertyName)
        {
            _innerDict.Remove(propertyName);
        }

        /// <summary>
        /// Clears the PropertyBag
        /// </summary>
        public void Clear()
        {
            _innerDict.Clear();
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a boolean
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the boolean property to retrieve</param>
        /// <returns>The boolean property value or false</returns>
        public bool GetBool(string propertyName)
        {
            // The unboxing cast throws InvalidCastException if the stored value is not a bool.
            return (bool)(Get(propertyName) ?? false);
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to an Int32
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the Int32 property to retrieve</param>
        /// <returns>The Int32 property value or 0</returns>
        public int GetInt32(string propertyName)
        {
            object val = Get(propertyName);
            if (val == null)
            {
                return 0;
            }

            // Any numeric type is converted, e.g. a stored 3.7 double gives 4 because
            // Convert.ToInt32 rounds to nearest. Non-numbers such as the string "5" give 0.
            if (SpecificEqualityComparer.IsNumberType(val.GetType()))
            {
                // Convert.ToInt32 throws OverflowException for values outside the Int32 range,
                // such as a long of 5000000000.
                return Convert.ToInt32(val);
            }
            return 0; // non-numeric return 0. All callers of this probably want some value of 0 or greater 
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a double
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the double property to retrieve</param>
        /// <returns>The double property value or 0</returns>
        public double GetDouble(string propertyName)
        {
            object val = Get(propertyName);
            if (val == null)
            {
                return 0.0;
            }

            if (SpecificEqualityComparer.IsNumberType(val.GetType()))
            {
                return Convert.ToDouble(val);
            }
            return 0.0; // non-numeric return 0. All callers of this probably want some value of 0 or greater 
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a byte
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the byte property to retrieve</param>
        /// <returns>The byte property value or 0</returns>
        public byte GetByte(string propertyName)
        {
            // The value is unboxed, so only a stored byte works; a stored int 5 throws
            // InvalidCastException.
            return (byte)(Get(propertyName) ?? (byte)0);
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a string
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the string property to retrieve</param>
        /// <returns>string property value or null</returns>
        public string GetString(string propertyName)
        {
            // Throws InvalidCastException for a stored non-string value.
            return (string)Get(propertyName);
        }

        /// <summary>
        /// Retrieves the property specified by the given name and converts it to a DateTime
        /// (Useful when first checking if the property exists)
        /// </summary>
        /// <param name="propertyName">The name of the DateTime property to retrieve</param>
        /// <returns>The DateTime property value or the def ault value for an uninitialized DateTime</returns>
        public DateTime GetDateTime(string propertyName)
        {
            object val = Get(propertyName);
            if (val == null)
            {
                // Missing gives DateTime.MinValue; a stored value of another type throws
                // InvalidCastException.
                val = new DateTime();
            }
            return (DateTime)val;
        }

        public void CopyFrom(IPropertyBag other)
        {
            // Existing properties are all removed first, so afterward the bag holds only what the
            // other bag has.
            _innerDict.Clear();
            foreach (string propertyName in other.PropertyNames)
            {
                // Add throws ArgumentException if two names from the other bag are equal under
                // this bag's comparer, e.g. "A" and "a" with the default case-insensitive
                // comparer.
                _innerDict.Add(propertyName, other.Get(propertyName));
            }
        }

        #region ISerializable

        protected PropertyBag(SerializationInfo info, StreamingContext context)
        {
            // The version read back is kept but not checked against CurVersion.
            version = info.GetValue("Version", typeof(Version)) as Version;
            _innerDict = info.GetValue("InnerDict", typeof(IDictionary<string, object>)) as IDictionary<string, object>;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", CurVersion);
            info.AddValue("InnerDict", _innerDict);
        }

        #endregion
    }
}
