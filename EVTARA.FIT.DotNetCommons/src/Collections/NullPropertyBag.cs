/*
 * Implements IPropertyBag as a bag that is always empty: every query reports no properties, every
 * write, removal or clear is discarded, and each typed getter returns the fallback its interface
 * documents, such as false, 0, null or an uninitialized DateTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public class NullPropertyBag : IPropertyBag
    {
        public IEnumerable<string> PropertyNames
        {
            get { return Enumerable.Empty<string>(); }
        }

        public int PropertyCount
        {
            get { return 0; }
        }

        public bool HasProperty(string propertyName)
        {
            return false;
        }

        public object Get(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Discards the value, so a later Get or HasProperty with the same name still returns null
        /// or false.
        /// </summary>
        public void Set(string propertyName, object value)
        {
            return;
        }

        public void Remove(string propertyName)
        {
            return;
        }

        public void Clear()
        {
            return;
        }

        public bool GetBool(string propertyName)
        {
            return false;
        }

        public int GetInt32(string propertyName)
        {
            return 0;
        }

        public double GetDouble(string propertyName)
        {
            return 0.0;
        }

        public byte GetByte(string propertyName)
        {
            return 0;
        }

        public string GetString(string propertyName)
        {
            return null;
        }

        public DateTime GetDateTime(string propertyName)
        {
            return new DateTime();
        }
    }
}
