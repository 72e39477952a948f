using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// An in-memory, basic .NET implementation of <see cref="IPropertyMap"/>.  It uses native container types such as 
    /// a .NET <c>Dictionary</c> for increased performance when running .NET. 
    /// </summary>    
    public class PropertyMap : PropertyMapBase
    {
        /// <summary>
        /// Nested maps are stored as IDictionary&lt;string, object&gt; and lists as
        /// IList&lt;object&gt;. Enumeration and CopyFrom rely on those shapes.
        /// </summary>
        protected IDictionary<string, Object> _map;

        protected UnderlyingTypeConverter _converter = new PureDotNetConverter();

        /// <summary>
        /// Wraps the given dictionary without copying, so both this map and the caller see every
        /// change.
        /// </summary>
        internal PropertyMap(IDictionary<String, Object> data)
        {
            _map = data;
        }

        /// <summary>
        /// Creates a new empty <see cref="IPropertyMap"/>
        /// </summary>
        /// 
        public PropertyMap()
        {
            _map = new Dictionary<string, object>();
        }

        #region IPessistive

        ///<inheritdoc/>
        public override bool IsNull(string name)
        {
            return _map.ContainsKey(name) && _map[name] == null;
        }

        ///<inheritdoc/>
        public override void SetNull(string name)
        {
            _map[name] = null;
        }

        ///<inheritdoc/>
        public override bool HasProperty(string name)
        {
            return _map.ContainsKey(name);
        }

        ///<inheritdoc/>
        public override void ClearProperty(string name)
        {
            _map.Remove(name); //should be silent if key not found
        }

        ///<inheritdoc/>
        public override IEnumerable<string> PropertyNames
        {
            get { return _map.Keys; } 
        }

        ///<inheritdoc/>
        public override int PropertyCount
        {
            get { return _map.Keys.Count; }
        }

        ///<inheritdoc/>
        public override SSTType GetPropertyType(string name)
        {
            // A missing key leaves o null, so the result is whatever GetSSTType reports for null,
            // the same as for a stored null.
            Object o;
            _map.TryGetValue(name, out o);
            
            return SSTUtils.GetSSTType(o);
        }

        ///<inheritdoc/>
        public override void ClearAll()
        {
            _map.Clear();
        }

        public override bool IsReadOnly
        {
            get { return false; }
        }
        #endregion

        #region Type with respect to underlying object model 

        /// <summary>
        /// A missing key or a null conversion gives default(T), so for value types a missing
        /// property reads as 0 or false.
        /// </summary>
        protected override T GetProperty<T>(string name)
        {
            if (!_map.ContainsKey(name))
                return default(T);

            object underlyingValue = _map[name];

            object result = _converter.FromUnderlyingType(underlyingValue, typeof(T));

            if (result == null)
                return default(T);

            return (T)result;
        }

        /// <summary>
        /// Sets a strongly-typed value in the <see cref="PropertyMap"/>.
        /// </summary>
        protected override void SetProperty<T>(string name, T value)
        {
            _map[name] = _converter.ToUnderlyingType(value);
            
        }

        /// <summary>
        /// Checks if a strongly-typed value in the <see cref="PropertyMap"/> can be gotten. This is the 
        /// preffered method of determining if the acutal underlying type of a property is implicitly convertable
        /// to the desired type.
        /// </summary>
        protected override bool CanGetProperty<T>(string name)
        {
            if (!_map.ContainsKey(name))
                return false;

            return _converter.CanGetFromUnderlyingType(_map[name], typeof(T));
        }

        /// <summary>
        /// Creates a new <see cref="IPropertyMap"/> and returns it.
        /// </summary>
        protected override IPropertyMap NewPropertyMap()
        {
            return new PropertyMap();
        }

        /// <summary>
        /// Creates a new <see cref="IPropertyList"/> and returns it.
        /// </summary>
        protected override IPropertyList NewPropertyList()
        {
            return new PropertyList();
        }
        #endregion

        public override IEnumerator<PropertyMapEntry> GetEnumerator()
        {
            return GetEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Raw nested dictionaries and lists are wrapped through the converter so callers never get
        /// the internal containers.
        /// </summary>
        private IEnumerable<PropertyMapEntry> GetEnumerable()
        {
            foreach (KeyValuePair<String, Object> entry in _map) 
            {
                Object val = entry.Value;
                if (val is IDictionary<String, Object>)
                {
                    val = _converter.FromUnderlyingType(val, typeof(IPropertyMap));
                }
                else if (val is IList<Object>) 
                {
                    val = _converter.FromUnderlyingType(val, typeof(IPropertyList));
                }
                yield return new PropertyMapEntry(entry.Key, val, SSTUtils.GetSSTType(val));
            }            
        }

        /// <summary>
        /// FIT extension. Copies all properties and values from the source. This is a 
        /// destructive operation. If the source contains references to maps or lists, 
        /// copies of these maps and lists will be created. The original object will not
        /// contain references to the copies. Other properties will be cleared and this map,
        /// and values from the source will be copied over to this map.
        /// </summary> 
        public void CopyFrom(IPropertyMap other)
        {
            PropertyMap otherPM = other as PropertyMap;

            if (otherPM != null)
            {
                //PropertyMaps from this library keep it super simple.
                _map.Clear();
                foreach (KeyValuePair<string, object> entry in otherPM._map)
                {
                    _map.Add(entry.Key, CopyValue(entry.Value));
                }
            }
            else
            {
                // Any other IPropertyMap implementation goes through the generic copy helper.
                SSTUtils.Copy(other, this);
            }
        }

        /// <summary>
        /// A stored value as CopyFrom copies it: nested maps and lists are copied at every depth,
        /// so no container stays shared with the source; any other value is returned as it is.
        /// </summary>
        internal static object CopyValue(object val)
        {
            if (val is IDictionary<string, object>)
            {
                PropertyMap mapCopy = new PropertyMap();
                mapCopy.CopyFrom(new PropertyMap((IDictionary<string, object>)val));
                return mapCopy._map;
            }
            if (val is IList<object>)
            {
                PropertyList listCopy = new PropertyList();
                listCopy.CopyFrom(new PropertyList((IList<object>)val));
                return listCopy.InternalList;
            }
            return val;
        }

        internal IDictionary<String, Object> InternalMap
        {
            get { return _map; }
        }        
    }
}
