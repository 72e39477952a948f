/*
 * Does for a string-keyed dictionary of raw values what IndexedPropertyList does for a list. Its
 * indexer returns nested dictionaries and lists wrapped by a per-instance
 * IndexedPureDotNetConverter, and its setter stores only simple values.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    public class IndexedPropertyMap : PropertyMap
    {
        internal IndexedPropertyMap(IDictionary<string, object> data) : base(data)
        {
            this._converter = new IndexedPureDotNetConverter();
        }

        public IndexedPropertyMap()
        {
            this._converter = new IndexedPureDotNetConverter();
        }

        /// <summary>
        /// Factory overrides: nested containers created for this map are the indexed variants.
        /// </summary>
        protected override IPropertyMap NewPropertyMap()
        {
            return new IndexedPropertyMap();
        }

        protected override IPropertyList NewPropertyList()
        {
            return new IndexedPropertyList();
        }

        public new object this[string propertyName]
        {
            get
            {
                object result = null;
                // A missing name yields null instead of throwing, so an absent name and a stored
                // null read the same.
                if (_map.ContainsKey(propertyName))
                {
                    result = _map[propertyName];
                    // Nested dictionaries and lists are wrapped on the way out; scalars are
                    // returned as stored.
                    if (result is IDictionary<string, object>)
                    {
                        result = this._converter.FromUnderlyingType(result, typeof(IPropertyMap));
                    }
                    else if (result is IList<object>)
                    {
                        result = this._converter.FromUnderlyingType(result, typeof(IPropertyList));
                    }
                }
                return result;
            }
            set
            {
                SSTType dataType = SSTUtils.GetSSTType(value);
                // Map and list wrappers and unrecognized types are refused, so only simple values
                // reach the raw dictionary.
                switch (dataType)
                {
                    case SSTType.Unknown:
                    case SSTType.PropertyMap:
                    case SSTType.PropertyList:
                        throw new NotSupportedException(string.Format("{0} is not a supported type for \"set\" operations.", value.GetType()));
                }
                // Overwrites an existing name or adds a new one.
                this._map[propertyName] = value;
            }
        }

    }
}
