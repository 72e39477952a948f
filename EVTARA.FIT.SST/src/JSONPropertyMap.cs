/*
 * Implements the property-map contract over a Newtonsoft JObject. Presence, null and type checks
 * read the JObject's properties directly. Typed reads and writes go through a NewtonsoftConverter,
 * which turns stored tokens into the requested .NET types and back. Nested objects and arrays come
 * out as property maps and lists through the same converter, and the factory methods create
 * JSON-backed maps and lists. The JObject is held by reference, so every change lands in it at
 * once.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace EVTARA.FIT.SST
{
    [Obsolete]
    public class JSONPropertyMap : PropertyMapBase
    {
        protected JObject _json;

        //Default constructor
        public JSONPropertyMap() : this(new JObject())
        {      
        }

        protected NewtonsoftConverter _converter = new NewtonsoftConverter();

        /// <summary>
        /// The given JObject is stored as is, not copied, so the caller and this map share all
        /// later changes.
        /// </summary>
        public JSONPropertyMap(JObject json)
        {
            _json = json;
        }

        #region IPessistive

        /// <summary>
        /// A property holding JSON null counts as null, but a missing one does not: for {"a":null},
        /// IsNull("a") is true while IsNull("b") is false.
        /// </summary>
        public override bool IsNull(string name)
        {
            JProperty prop = _json.Property(name);
            if (prop == null)
                return false;

            JToken token = prop.Value;
            if (token == null)
                return true;

            if (token is JValue && ( ((JValue)token).Value == null))
                return true;

            return false;
        }

        /// <summary>
        /// Stores an explicit JSON null. The key stays in PropertyNames and PropertyCount, while
        /// IsNull reports true and HasProperty reports false.
        /// </summary>
        public override void SetNull(string name)
        {
            _json[name] = new JValue( (object)null );
        }

        /// <summary>
        /// Unlike IsNull, this treats a null-valued property as absent, so each name is present,
        /// null or missing: for {"a":null}, HasProperty("a") is false.
        /// </summary>
        public override bool HasProperty(string name)
        {
            JProperty prop = _json.Property(name);
            if (prop == null)
                return false;

            JToken token = prop.Value;
            if (token == null)
                return false;

            if (token is JValue && ((JValue)token).Value == null)
                return false;

            return true;
        }

        public override void ClearProperty(string name)
        {
            _json.Remove(name);
        }

        public override IEnumerable<string> PropertyNames
        {
            get 
            {
                return _json.Properties().Select( p => p.Name );
            }
        }

        public override int PropertyCount
        {
            get 
            { 
                return _json.Count;
            }
        }

        /// <summary>
        /// Scalars are typed from their underlying CLR value, objects map to PropertyMap and arrays
        /// to PropertyList; a missing name or any other token kind gives Unknown.
        /// </summary>
        public override SSTType GetPropertyType(string name)
        {
            JToken token = null;
            JProperty prop = _json.Property(name);
            if (prop != null) token = prop.Value; 

            if (token == null) return SSTType.Unknown;

            if (token is JValue) return SSTUtils.GetSSTType(((JValue)token).Value);
            if (token is JObject) return SSTType.PropertyMap;
            if (token is JArray) return SSTType.PropertyList;

            return SSTType.Unknown;
        }

        public override void ClearAll()
        {
            _json.RemoveAll();
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region Value getting/setting 

        /// <summary>
        /// A missing name, or a value the converter turns into null, yields default(T), for example
        /// 0 for int; use CanGetProperty to tell these apart from a stored value.
        /// </summary>
        protected override T GetProperty<T>(string name)
        {
            if (!_json.ContainsKey(name))
                return default(T);

            object val = _json[name];
            object result = _converter.FromUnderlyingType(val, typeof(T));

            if (result == null)
                return default(T);

            return (T)result;
        }

        protected override void SetProperty<T>(string name, T value)
        {
            // The converter's result must be a JToken, or the explicit cast throws
            // InvalidCastException.
            _json[name] = (JToken)_converter.ToUnderlyingType(value);
        }

        protected override bool CanGetProperty<T>(string name)
        {
            if (!_json.ContainsKey(name))
                return false;

            return _converter.CanGetFromUnderlyingType(_json[name], typeof(T));

        }        

        /// <summary>
        /// Creates a new <see cref="IPropertyMap"/> and returns it.
        /// </summary>
        protected override IPropertyMap NewPropertyMap()
        {
            return new JSONPropertyMap();
        }

        /// <summary>
        /// Creates a new <see cref="IPropertyList"/> and returns it.
        /// </summary>
        protected override IPropertyList NewPropertyList()
        {
            return new JSONPropertyList();
        }        

        #endregion
    
        public override IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Runs lazily over the live JObject. Scalars yield their raw value, objects and arrays are
        /// wrapped as a property map and list, and any other token yields null.
        /// </summary>
        private IEnumerable<PropertyMapEntry> GetEnumerable()
        {
            foreach (KeyValuePair<string, JToken> entry in _json) 
            {
                object val = null;
                JToken value = entry.Value;
                if (value is JValue)
                {
                    val = ((JValue)value).Value;
                }
                else if (value is JObject)
                {
                    val = _converter.FromUnderlyingType(value, typeof(IPropertyMap));
                }
                else if (value is JArray)
                {
                    val = _converter.FromUnderlyingType(value, typeof(IPropertyList));
                }

                yield return new PropertyMapEntry( entry.Key, val, SSTUtils.GetSSTType(val));
            }
        }

        /// <summary>
        /// Returns the internal JObject itself, so changes made through it alter this map.
        /// </summary>
        internal JObject JSON
        {
            get { return _json; }
        }
    }

}
