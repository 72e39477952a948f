using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// A JSON Property list
    /// </summary>
    [Obsolete]
    public class JSONPropertyList : PropertyListBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JSONPropertyList"/> class.
        /// </summary>
        /// <param name="json">The JSON.</param>
        public JSONPropertyList(JArray json)
        {
            this._json = json;

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JSONPropertyList"/> class.
        /// </summary>
        public JSONPropertyList()
            : this(new JArray())
        {
        }

        #region PropertyListBase overrides

        /// <summary>
        /// Gets the number of elements contained in the <see cref="PropertyListBase"/>.
        /// </summary>
        /// <value></value>
        /// <returns>The number of elements contained in the <see cref="PropertyListBase"/>.</returns>
        public override int Count
        {
            get { return this._json.Count; }
        }

        /// <summary>
        /// Removes all items from the <see cref="PropertyListBase"/>.
        /// </summary>
        public override void Clear()
        {
            this._json.Clear();
        }

        /// <summary>
        /// Removes the <see cref="PropertyListBase"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        public override void RemoveAt(int index)
        {
            this._json.RemoveAt(index);
        }

        /// <summary>
        /// Determines whether the item at the specified index is a null value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>true if this item is null; otherwise false.</returns>
        public override bool IsNull(int index)
        {
            // An index outside the array throws ArgumentOutOfRangeException; the null checks only
            // cover stored null tokens.
            JToken token = this._json[index];
            if (token == null)
            {
                return true;
            }

            if (token is JValue && ((JValue)token).Value == null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the item at the specified index to null.
        /// </summary>
        /// <param name="index">The index.</param>
        public override void SetNull(int index)
        {
            // Null is stored as a JValue holding null, not a missing token, so Count is unchanged.
            this._json[index] = new JValue((object)null);
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The SST type of the property.</returns>
        public override SSTType GetPropertyType(int index)
        {
            JToken token = this._json[index];
            if (token == null)
            {
                return SSTType.Unknown;
            }
            else if (token is JValue)
            {
                // A scalar's type comes from its payload, so a null JValue is classified by what
                // GetSSTType returns for null.
                return SSTUtils.GetSSTType(((JValue)token).Value);
            }
            else if (token is JObject)
            {
                return SSTType.PropertyMap;
            }
            else if (token is JArray)
            {
                return SSTType.PropertyList;
            }

            return SSTType.Unknown;
        }

        /// <summary>
        /// Determines whether this list is read-only.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this list is read-only; otherwise, <c>false</c>.
        /// </value>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the property.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        protected override T GetProperty<T>(int index)
        {
            JToken token = this._json[index];
            // A conversion returning null becomes default(T), so a stored null reads as 0 or false
            // for value types.
            object converted = this._converter.FromUnderlyingType(token, typeof(T));
            if (converted == null)
            {
                return default(T);
            }
            return (T)converted;
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        protected override void SetProperty(int index, object value)
        {
            // The cast assumes NewtonsoftConverter always returns a JToken; an unsupported value
            // type throws ArgumentException first.
            this._json[index] = (JToken)this._converter.ToUnderlyingType(value);
        }

        /// <summary>
        /// Inserts the property.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        protected override void InsertProperty(int index, object value)
        {
            this._json.Insert(index, (JToken)this._converter.ToUnderlyingType(value));
        }

        /// <summary>
        /// Adds the property.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void AddProperty(object value)
        {
            this._json.Add((JToken)this._converter.ToUnderlyingType(value));
        }

        protected override bool CanGetProperty<T>(int index)
        {
            JToken token = this._json[index];
            return this._converter.CanGetFromUnderlyingType(token, typeof(T));
        }

        protected override IPropertyList NewPropertyList()
        {
            return new JSONPropertyList();
        }

        protected override IPropertyMap NewPropertyMap()
        {
            return new JSONPropertyMap();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the list.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public override IEnumerator<PropertyListEntry> GetEnumerator()
        {
            return this.GetEnumerable().GetEnumerator();
        }

        private IEnumerable<PropertyListEntry> GetEnumerable()
        {
            foreach (JToken token in this._json)
            {
                object converted = null;
                // Can't use overridden properties of PropertyListEntry
                // PropertyType hinges on the Value, "is" goes from most specific to least
                // This has to go first, because GetPropertyType needs to know the difference between string and Unknown
                if (token is JValue)
                {
                    converted = ((JValue)token).Value;
                }
                // These need proper wrappers - not doing so can cause the Proper Get<T> to fail for certain outcomes of TryGetValue
                else if (token is JObject)
                {
                    // Nested objects and arrays go through the converter so the entry carries the
                    // cached wrapper instead of a raw JToken.
                    converted = this._converter.FromUnderlyingType(token, typeof(IPropertyMap));
                }
                else if (token is JArray)
                {
                    converted = this._converter.FromUnderlyingType(token, typeof(IPropertyList));
                }
                // A token that is none of JValue, JObject or JArray yields a null value.
                yield return new PropertyListEntry(converted, SSTUtils.GetSSTType(converted));
            }
        }

        #endregion

        #region JSONPropertyList Specific

        /// <summary>
        /// Gets the JSON list.
        /// </summary>
        /// <value>The JSON.</value>
        internal JArray JSON
        {
            // Exposes the live array; changes to it are seen by this list and by any cached
            // wrapper.
            get { return this._json; }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Holds the Newtonsoft JSON list
        /// </summary>
        private JArray _json;

        /// <summary>
        /// Holds the converter
        /// </summary>
        private NewtonsoftConverter _converter = new NewtonsoftConverter();

        #endregion
    }

}
