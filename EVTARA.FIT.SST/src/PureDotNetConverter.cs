/*
 * Converts between the wrappers callers see and what a map or list stores. ToUnderlyingType
 * unwraps a PropertyMap or PropertyList to its inner dictionary or list. FromUnderlyingType wraps
 * such values back, or converts simple values through SSTUtils.ConvertSimpleType. Both directions
 * record wrappers in _cachedWrappers, keyed by the inner object, and FromUnderlyingType looks
 * there before building a new wrapper. CanGetFromUnderlyingType repeats FromUnderlyingType's
 * checks without building anything.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Default converter of <see cref="PropertyMap"/> and <see cref="PropertyList"/>: nested maps
    /// and lists are stored as their inner dictionary and list, simple values as they are.
    /// </summary>
    public class PureDotNetConverter : UnderlyingTypeConverter
    {
        public override object ToUnderlyingType(object value)
        {
            if (value == null)
            {
                return null;
            }

            switch (SSTUtils.GetSSTType(value))
            {
                case SSTType.PropertyMap:
                    {
                        object innerMap = ((PropertyMap)value).InternalMap;
                        // The wrapper is stored under its inner map so that a later
                        // FromUnderlyingType on that map can find it through TryGetCachedWrapper
                        // instead of making a second PropertyMap.
                        this._cachedWrappers[innerMap] = value;
                        return innerMap;
                    }
                case SSTType.PropertyList:
                    {
                        object innerList = ((PropertyList)value).InternalList;
                        this._cachedWrappers[innerList] = value;
                        return innerList;
                    }
                default:
                    return value;
            }
        }

        public override object FromUnderlyingType(object value, Type targetType)
        {
            if (value == null)
            {
                return null;
            }

            // A value already of the requested type is returned unchanged: a stored long asked for
            // as long comes back as is, while an int asked for as long goes on to Convert.ToInt64.
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            if (targetType == typeof(IPropertyMap))
            {
                // A value that is not a dictionary skips this branch and reaches ConvertSimpleType
                // with SSTType.PropertyMap, which has no case there, so null is returned.
                if (value is IDictionary<string, object>)
                {
                    IPropertyMap wrapper = TryGetCachedWrapper<IPropertyMap>(value);
                    if (wrapper == null)
                    {
                        wrapper = new PropertyMap(value as IDictionary<string, object>);
                        this._cachedWrappers[value] = wrapper;
                    }
                    return wrapper;
                }
            }
            else if (targetType == typeof(IPropertyList))
            {
                if (value is IList<object>)
                {
                    IPropertyList wrapper = TryGetCachedWrapper<IPropertyList>(value);
                    if (wrapper == null)
                    {
                        wrapper = new PropertyList(value as IList<object>);
                        this._cachedWrappers[value] = wrapper;
                    }
                    return wrapper;
                }
            }

            // Simple values convert between simple types; binary and dates read back from JSON
            // are Base64 and ISO 8601 strings.
            return SSTUtils.ConvertSimpleType(value, SSTUtils.GetSSTType(targetType));
        }

        public override bool CanGetFromUnderlyingType(object value, Type targetType)
        {
            if (value == null)
            {
                return false;
            }

            if (targetType.IsInstanceOfType(value))
            {
                return true;
            }

            if (targetType == typeof(IPropertyMap))
            {
                return value is IDictionary<string, object>;
            }
            else if (targetType == typeof(IPropertyList))
            {
                return value is IList<object>;
            }

            // The conversion is attempted and its result discarded. Since ConvertSimpleType
            // returns null for any failure, a string "abc" asked for as int gives false and "42"
            // gives true.
            return SSTUtils.ConvertSimpleType(value, SSTUtils.GetSSTType(targetType)) != null;
        }
    }
}
