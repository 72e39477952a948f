using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Newtonsoft Converter class, knows how to handle those cases where direct casting won't work
    /// This class will only be required until refactoring of PropertyMapBase and PropertyListBase.
    /// </summary>
    [Obsolete]
    public class NewtonsoftConverter : UnderlyingTypeConverter
    {
        /// <summary>
        /// Converts from ISST Types to Underlying .NET Types
        /// </summary>
        /// <param name="value">The .NET value.</param>
        /// <returns>A Newtonsoft JSON class.</returns>
        public override object ToUnderlyingType(object value)
        {
            // Null is a JValue with a null underlying value
            // While the value is null, it is null of a .net type
            if (value == null)
            {
                // Null becomes a JValue holding null, so a JSON list keeps a slot for it instead
                // of a missing token.
                return new JValue((object)null);
            }
            
            
            SSTType origType = SSTUtils.GetSSTType(value);

            // Unsupported types throw rather than being stored, keeping every stored token
            // readable later.
            if (origType == SSTType.Unknown && value != null)
            {
                throw new ArgumentException(string.Format("The type {0} is not supported", value.GetType().FullName));
            }

            // Check for JSON types first
            switch (origType)
            {
                case SSTType.PropertyMap:
                    {
                        // The cast assumes any PropertyMap given here is a JSONPropertyMap; other
                        // implementations throw InvalidCastException.
                        object innerMap = ((JSONPropertyMap)value).JSON;
                        // if the Newtonsoft object gets GCed we don't want to free the outer wrapper,
                        // so ignore errors on the other side of the weak reference
                        this._cachedWrappers[innerMap] = value;
                        return innerMap;
                    }
                case SSTType.PropertyList:
                    {
                        object innerList = ((JSONPropertyList)value).JSON;
                        // if the Newtonsoft object gets GCed we don't want to free the outer wrapper,
                        // so ignore errors on the other side of the weak reference
                        this._cachedWrappers[innerList] = value;
                        return innerList;
                    }
                default:
                    // Every remaining scalar is wrapped in a new JValue, so identity of the
                    // original object is not kept.
                    return new JValue(value);
            }
        }

        /// <summary>
        /// Converts from Underlying .NET Types to SST Types
        /// </summary>
        /// <param name="value">A Newtonsoft JSON type</param>
        /// <param name="targetType">Type of the SST.</param>
        /// <returns>An SST type value</returns>
        public override object FromUnderlyingType(object value, Type targetType)
        {
            // Non-JToken input returns null rather than throwing.
            JToken token = value as JToken;
            // We can only accept a JToken as the underlying value
            // We also don't allow null JValues
            // We may get an null result for Property List because we know nulls are being stored as null JValues
            if (token == null)
            {
                return null;
            }

            // Check for JSON Types first;
            SSTType convertType = SSTUtils.GetSSTType(targetType);

            // We throw an exception for an unknown type
            if (convertType == SSTType.Unknown)
            {
                throw new ArgumentException(string.Format("The type {0} is not supported", targetType.FullName));
            }

            switch (convertType)
            {
                case SSTType.PropertyMap:
                    {
                        JObject jObject = token as JObject;
                        if (jObject == null)
                        {
                            // A non-object token requested as a map falls through to the final
                            // null return.
                            break;
                        }

                        // see if the object exists in the cache as another PropertyMap implemenation
                        // This will keep the data in the SST a list until it is modified.
                        IPropertyMap wrapper = TryGetCachedWrapper<IPropertyMap>(jObject);
                        if (wrapper == null)
                        {
                            wrapper = new JSONPropertyMap(jObject);
                            this._cachedWrappers[jObject] = wrapper;
                        }
                        return wrapper;
                    }
                case SSTType.PropertyList:
                    {
                        JArray jArray = token as JArray;
                        if (jArray == null)
                        {
                            break;
                        }

                        // see if the object exists in the cache as another PropertyMap implemenation
                        // This will keep the data in the SST a list until it is modified.
                        IPropertyList wrapper = TryGetCachedWrapper<IPropertyList>(jArray);
                        if (wrapper == null)
                        {
                            wrapper = new JSONPropertyList(jArray);
                            this._cachedWrappers[jArray] = wrapper;
                        }
                        return wrapper;
                    }
                default:
                    {
                        JValue jValue = token as JValue;
                        if (jValue == null)
                        {
                            break;
                        }
                        // Returns the raw JValue payload without coercing to the target type; the
                        // caller's cast may throw if the JSON type differs.
                        return jValue.Value;
                    }
            }

            return null;
        }

        /// <summary>
        /// Determines whether this underlying type can be converted to an SST Type
        /// </summary>
        /// <param name="value">An Newtonsoft JSON type</param>
        /// <param name="targetType">Type of the SST.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can get from underlying] the specified value; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanGetFromUnderlyingType(object value, Type targetType)
        {
            JToken token = value as JToken;
            // We we don't have a JToken or we have an the null JValue return false
            if (token == null || (token is JValue && ((JValue)token).Value == null))
            {
                return false;
            }

            SSTType convertType = SSTUtils.GetSSTType(targetType);
            // We return false for unknown types
            if (convertType == SSTType.Unknown)
            {
                return false;
            }

            switch (convertType)
            {
                case SSTType.PropertyList:
                    {
                        return token is JArray;
                    }
                case SSTType.PropertyMap:
                    {
                        return token is JObject;
                    }
                default:
                    {
                        // Only checks the token shape, not whether the payload actually matches
                        // the requested scalar type.
                        return token is JValue;
                    }
            }

        }

    }
}
