/*
 * Translates between property-map and property-list wrappers and the plain .NET dictionaries,
 * lists and scalars they hold. ToUnderlyingType unwraps an IndexedPropertyMap or
 * IndexedPropertyList to its inner collection and records the wrapper in _cachedWrappers, keyed by
 * that collection. FromUnderlyingType checks that cache before building a wrapper, so a collection
 * seen before can come back as the wrapper recorded for it. CanGetFromUnderlyingType answers the
 * same questions as FromUnderlyingType without keeping a result.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.SST
{
    public class IndexedPureDotNetConverter : UnderlyingTypeConverter
    {
        public override object ToUnderlyingType(object value)
        {
            // Null stays null
            if (value == null)
            {
                return null;
            }

            // Precondition: a PropertyMap or PropertyList value must be the indexed
            // implementation, because the casts below throw InvalidCastException for any other
            // class.
            SSTType origType = SSTUtils.GetSSTType(value);
            switch (origType)
            {
                case SSTType.PropertyMap:
                    {
                        object innerMap = ((IndexedPropertyMap)value).InternalMap;
                        this._cachedWrappers[innerMap] = value;
                        return innerMap;
                    }
                case SSTType.PropertyList:
                    {
                        object innerList = ((IndexedPropertyList)value).InternalList;
                        this._cachedWrappers[innerList] = value;
                        return innerList;
                    }
                default:
                    // Scalars, and anything GetSSTType reports as Unknown, are returned unchanged.
                    return value;
            }
        }

        public override object FromUnderlyingType(object value, Type targetType)
        {
            // Null is already Null
            if (value == null)
            {
                return null;
            }

            // Standard supports .NET types as well, so just see if it's already of that type
            if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            // Special case for turning a Base64 string into a byte array
            if (value is string && targetType == typeof(byte[]))
            {
                // Invalid Base64 throws FormatException here; callers can ask
                // CanGetFromUnderlyingType first.
                return Convert.FromBase64String((string)value);
            }

            if (targetType == typeof(IPropertyMap))
            {
                if (value is IDictionary<string, object>)
                {
                    IPropertyMap wrapper = TryGetCachedWrapper<IPropertyMap>(value);
                    if (wrapper == null)
                    {
                        wrapper = new IndexedPropertyMap(value as IDictionary<string, object>);
                        // Recording the new wrapper lets a later read of the same dictionary
                        // return this instance.
                        this._cachedWrappers[value] = wrapper;
                    }

                    return wrapper;
                }
                else if (value is IPropertyMap)
                {
                    return value;
                }
            }
            else if (targetType == typeof(IPropertyList))
            {
                if (value is IList<object>)
                {
                    IPropertyList wrapper = TryGetCachedWrapper<IPropertyList>(value);
                    if (wrapper == null)
                    {
                        wrapper = new IndexedPropertyList(value as IList<object>);
                        // Recording the new wrapper lets a later read of the same list return this
                        // instance.
                        this._cachedWrappers[value] = wrapper;
                    }
                    return wrapper;
                }
                else if (value is IPropertyList)
                {
                    return value;
                }
            }

            // Last resort, using invariant culture. A long 5 requested as int gives 5, and the
            // string 42 requested as int gives 42. The string abc throws FormatException, which is
            // swallowed, so the method returns null. Null therefore means either null input or a
            // failed conversion.
            try
            {
                return Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            { }

            return null;
        }

        public override bool CanGetFromUnderlyingType(object value, Type targetType)
        {
            // Null is already Null
            if (value == null)
            {
                // Unlike FromUnderlyingType, null input reports false, so a null entry counts as
                // not readable as any type.
                return false;
            }

            // Standard supports .NET types as well, so just see if it's already of that type
            if (targetType.IsInstanceOfType(value) || targetType.IsAssignableFrom(value.GetType()))
            {
                return true;
            }

            // The Base64 case of FromUnderlyingType: a valid Base64 string can be read as binary.
            if (value is string && targetType == typeof(byte[]))
            {
                return SSTUtils.ConvertSimpleType(value, SSTType.Binary) != null;
            }

            if (targetType == typeof(IPropertyMap))
            {
                return (value is IDictionary<string, object>) || (value is IPropertyMap);
            }
            else if (targetType == typeof(IPropertyList))
            {
                return (value is IList<object>) || (value is IPropertyList);
            }

            try
            {
                // Performs the conversion and discards the result; whether it throws is the only
                // signal.
                Convert.ChangeType(value, targetType, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
            }

            return false;
        }

    }
}
