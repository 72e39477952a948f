/*
 * Exposes a list of raw values through the property-list API. Stored dictionaries and lists come
 * back wrapped by an IndexedPureDotNetConverter that each instance creates for itself. The indexer
 * wraps nested containers when reading and accepts only simple values when writing.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A class that contains an SST Property list, based on a WMAS data list
    /// See PropertyList for the different list implementation.
    /// </summary>
    public class IndexedPropertyList : PropertyList
    {
        internal IndexedPropertyList(IList<object> list) : base(list)
        {
            // Each list owns a separate converter, so the wrapper cache in _cachedWrappers is per
            // list instance and is not shared with other lists.
            this._converter = new IndexedPureDotNetConverter();
        }

        /// <summary>
        /// Create an empty IndexedPropertyList
        /// </summary>
        public IndexedPropertyList()
        {
            this._converter = new IndexedPureDotNetConverter();
        }

        /// <summary>
        /// Factory override: containers this list creates are the indexed variants, matching what
        /// the indexer hands out for nested data.
        /// </summary>
        protected override IPropertyList NewPropertyList()
        {
            return new IndexedPropertyList();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new IndexedPropertyMap();
        }

        public new object this[int index]
        {
            get
            {
                object result = this._list[index];
                // A raw dictionary, such as a nested object, comes back as an IPropertyMap wrapper
                // and a raw list as an IPropertyList. Scalars pass through unchanged.
                if (result is IDictionary<string, object>)
                {
                    result = this._converter.FromUnderlyingType(result, typeof(IPropertyMap));
                }
                else if (result is IList<object>)
                {
                    result = this._converter.FromUnderlyingType(result, typeof(IPropertyList));
                }
                return result;
            }
            set
            {
                SSTType dataType = SSTUtils.GetSSTType(value);
                // Rejects map and list wrappers and unrecognized types, so only simple values are
                // written into the raw list through this indexer.
                switch (dataType)
                {
                    case SSTType.Unknown:
                    case SSTType.PropertyMap:
                    case SSTType.PropertyList:
                        throw new NotSupportedException(string.Format("{0} is not a supported type for \"set\" operations.", value.GetType()));
                }
                this._list[index] = value;
            }
        }
    }
}
