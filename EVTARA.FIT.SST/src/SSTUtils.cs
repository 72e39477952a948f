/*
 * Helpers shared by property maps and lists. GetSSTType classifies values and types, and
 * ConvertSimpleType turns a simple value into another simple type, returning null instead of
 * throwing when that fails. The two Copy methods rebuild a destination from a source, recursing
 * into nested maps and lists they create in the destination. WriteJSON walks a map through
 * WriteMap, WriteList and WriteValue into a Json.NET writer. ReadJSONString and ReadJSON load a
 * JObject and fill a map through ReadObject and ReadArray.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVTARA.FIT.SST
{
    /// <summary>
    /// Type classification, conversion, copying and JSON reading/writing for property maps and
    /// lists.
    /// </summary>
    public static class SSTUtils
    {
        /// <summary>
        /// Classifies a value; null and unsupported types are <see cref="SSTType.Unknown"/>. Stored
        /// dictionaries and lists count as maps and lists.
        /// </summary>
        public static SSTType GetSSTType(object value)
        {
            if (value == null)
            {
                return SSTType.Unknown;
            }
            return GetSSTType(value.GetType());
        }

        public static SSTType GetSSTType(Type type)
        {
            if (type == typeof(bool))
                return SSTType.Bool;
            if (type == typeof(int))
                return SSTType.Int;
            if (type == typeof(long))
                return SSTType.Long;
            if (type == typeof(double))
                return SSTType.Double;
            if (type == typeof(string))
                return SSTType.String;
            // Both DateTime and DateTimeOffset count as Date, so code holding a Date value
            // converts it with ConvertSimpleType before casting to DateTimeOffset, as Copy does.
            if (type == typeof(DateTimeOffset) || type == typeof(DateTime))
                return SSTType.Date;
            if (type == typeof(byte[]))
                return SSTType.Binary;
            // Checked by assignability, so a PropertyMap wrapper and a stored Dictionary<string,
            // object> both classify as PropertyMap. Types not listed, such as float, decimal or
            // short, fall through to Unknown: GetSSTType(1.5f) is Unknown.
            if (typeof(IPropertyMap).IsAssignableFrom(type) || typeof(IDictionary<string, object>).IsAssignableFrom(type))
                return SSTType.PropertyMap;
            if (typeof(IPropertyList).IsAssignableFrom(type) || typeof(IList<object>).IsAssignableFrom(type))
                return SSTType.PropertyList;
            return SSTType.Unknown;
        }

        /// <summary>
        /// Date and Binary count as simple; only Unknown and the two container kinds do not.
        /// </summary>
        public static bool IsSimpleType(SSTType type)
        {
            switch (type)
            {
                case SSTType.Unknown:
                case SSTType.PropertyMap:
                case SSTType.PropertyList:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Converts a simple value to the .NET type of the given simple type; null when the value is
        /// null or cannot be converted. Strings convert to dates (ISO 8601) and binary (Base64).
        /// </summary>
        public static object ConvertSimpleType(object value, SSTType type)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                // PropertyMap, PropertyList and Unknown have no case here and end at the final
                // return null.
                switch (type)
                {
                    case SSTType.Bool:
                        // Convert.ToBoolean accepts "True" or "false" in any case and numbers,
                        // with non-zero as true; "yes" throws FormatException and yields null.
                        return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    case SSTType.Int:
                        // Doubles round to the nearest even integer, so 2.5 gives 2 and 3.5 gives
                        // 4. A long of 3000000000 overflows, "12.0" is a FormatException, and a
                        // byte[] or DateTimeOffset is not IConvertible; all three give null.
                        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case SSTType.Long:
                        return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    case SSTType.Double:
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case SSTType.String:
                        if (value is byte[])
                            return Convert.ToBase64String((byte[])value);
                        // The "o" round-trip format keeps the offset and full precision, and the
                        // Date case's DateTimeOffset.Parse reads it back.
                        if (value is DateTimeOffset)
                            return ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture);
                        // Numbers, bools, DateTime and strings are IConvertible and use the
                        // invariant culture, so 0.5 becomes "0.5", not "0,5"; anything else, such
                        // as a nested map, gives null.
                        if (value is IConvertible)
                            return Convert.ToString(value, CultureInfo.InvariantCulture);
                        return null;
                    case SSTType.Date:
                        if (value is DateTimeOffset)
                            return value;
                        // The offset comes from the DateTime's Kind: Utc gives offset zero, while
                        // Local and Unspecified get the local zone's offset.
                        if (value is DateTime)
                            return new DateTimeOffset((DateTime)value);
                        // A string that is not a date throws FormatException and yields null.
                        if (value is string)
                            return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture);
                        return null;
                    case SSTType.Binary:
                        if (value is byte[])
                            return value;
                        // Text that is not valid Base64 throws FormatException and yields null.
                        if (value is string)
                            return Convert.FromBase64String((string)value);
                        return null;
                }
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            return null;
        }

        /// <summary>
        /// Replaces the destination's properties with copies of the source's; nested maps and lists
        /// are copied in depth.
        /// </summary>
        public static void Copy(this IPropertyMap source, IPropertyMap dest)
        {
            // Clearing first makes the destination an exact copy: a property present only in dest
            // is gone afterwards.
            dest.ClearAll();
            foreach (PropertyMapEntry entry in source)
            {
                string name = entry.Name;
                switch (entry.Type)
                {
                    case SSTType.PropertyMap:
                        // The nested map is created in dest and filled recursively, so no nested
                        // map or list ends up shared between source and dest.
                        Copy((IPropertyMap)entry.Value, dest.SetNewPropertyMap(name));
                        break;
                    case SSTType.PropertyList:
                        Copy((IPropertyList)entry.Value, dest.SetNewPropertyList(name));
                        break;
                    case SSTType.Bool:
                        dest.SetBool(name, (bool)entry.Value);
                        break;
                    case SSTType.Int:
                        dest.SetInt(name, (int)entry.Value);
                        break;
                    case SSTType.Long:
                        dest.SetLong(name, (long)entry.Value);
                        break;
                    case SSTType.Double:
                        dest.SetDouble(name, (double)entry.Value);
                        break;
                    case SSTType.String:
                        dest.SetString(name, (string)entry.Value);
                        break;
                    case SSTType.Date:
                        // A Date may be held as DateTime or DateTimeOffset; converting first lets
                        // the cast succeed for both.
                        dest.SetDate(name, (DateTimeOffset)ConvertSimpleType(entry.Value, SSTType.Date));
                        break;
                    case SSTType.Binary:
                        // The array is cloned so that changing bytes in one map does not show in
                        // the other.
                        dest.SetBinary(name, (byte[])((byte[])entry.Value).Clone());
                        break;
                    default:
                        // Only null is accepted for an Unknown type. A non-null value of another
                        // type, such as a float, throws, and the properties copied before it
                        // remain in dest.
                        if (entry.Value != null)
                            throw new NotSupportedException(string.Format("{0} is not a supported type.", entry.Value.GetType()));
                        dest.SetNull(name);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the destination's items with copies of the source's; nested maps and lists are
        /// copied in depth.
        /// </summary>
        public static void Copy(IPropertyList source, IPropertyList dest)
        {
            // Items are appended after clearing, so dest ends with the source's items at the same
            // indexes.
            dest.Clear();
            foreach (PropertyListEntry entry in source)
            {
                switch (entry.Type)
                {
                    case SSTType.PropertyMap:
                        Copy((IPropertyMap)entry.Value, dest.AddNewPropertyMap());
                        break;
                    case SSTType.PropertyList:
                        Copy((IPropertyList)entry.Value, dest.AddNewPropertyList());
                        break;
                    case SSTType.Bool:
                        dest.AddBool((bool)entry.Value);
                        break;
                    case SSTType.Int:
                        dest.AddInt((int)entry.Value);
                        break;
                    case SSTType.Long:
                        dest.AddLong((long)entry.Value);
                        break;
                    case SSTType.Double:
                        dest.AddDouble((double)entry.Value);
                        break;
                    case SSTType.String:
                        dest.AddString((string)entry.Value);
                        break;
                    case SSTType.Date:
                        dest.AddDate((DateTimeOffset)ConvertSimpleType(entry.Value, SSTType.Date));
                        break;
                    case SSTType.Binary:
                        dest.AddBinary((byte[])((byte[])entry.Value).Clone());
                        break;
                    default:
                        // As in the map copy, a non-null value of an unsupported type throws part
                        // way through, leaving the items already appended.
                        if (entry.Value != null)
                            throw new NotSupportedException(string.Format("{0} is not a supported type.", entry.Value.GetType()));
                        // A null slot is kept as a null slot.
                        dest.AddString(null);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes the map as a JSON object; binary values become Base64 strings and dates ISO 8601
        /// strings.
        /// </summary>
        public static void WriteJSON(IPropertyMap map, StringBuilder json, bool readable)
        {
            // The StringWriter appends to the caller's builder, so text already in json is kept
            // and the map's JSON follows it. Disposing the writers at the end of the using blocks
            // flushes the output.
            using (StringWriter sw = new StringWriter(json, CultureInfo.InvariantCulture))
            using (JsonTextWriter writer = new JsonTextWriter(sw))
            {
                // Indented output puts each property on its own line; None writes the whole object
                // on one line.
                writer.Formatting = readable ? Formatting.Indented : Formatting.None;
                WriteMap(map, writer);
            }
        }

        private static void WriteMap(IPropertyMap map, JsonWriter writer)
        {
            writer.WriteStartObject();
            // Properties are written in the map's enumeration order.
            foreach (PropertyMapEntry entry in map)
            {
                writer.WritePropertyName(entry.Name);
                WriteValue(entry.Value, entry.Type, writer);
            }
            writer.WriteEndObject();
        }

        private static void WriteList(IPropertyList list, JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (PropertyListEntry entry in list)
            {
                WriteValue(entry.Value, entry.Type, writer);
            }
            writer.WriteEndArray();
        }

        private static void WriteValue(object value, SSTType type, JsonWriter writer)
        {
            switch (type)
            {
                case SSTType.PropertyMap:
                    WriteMap((IPropertyMap)value, writer);
                    break;
                case SSTType.PropertyList:
                    WriteList((IPropertyList)value, writer);
                    break;
                case SSTType.Binary:
                    // JSON has no binary type, so the bytes go out as Base64. ReadJSON brings them
                    // back as a string, which ConvertSimpleType decodes when the value is read as
                    // binary.
                    writer.WriteValue(Convert.ToBase64String((byte[])value));
                    break;
                default:
                    // Simple values, dates included, go to Json.NET's WriteValue(object), which
                    // writes dates as ISO 8601 text by default. A null reaching this branch is
                    // written as JSON null, and a non-null value that is not simple throws.
                    if (value != null && !IsSimpleType(type))
                        throw new NotSupportedException(string.Format("{0} is not a supported type.", value.GetType()));
                    writer.WriteValue(value);
                    break;
            }
        }

        /// <summary>
        /// Reads a JSON object into the map. Whole numbers are read as long; strings stay strings
        /// (dates and binary are converted when read as such).
        /// </summary>
        public static void ReadJSONString(string json, IPropertyMap map)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                // Without this, Json.NET would turn date-looking strings into Date tokens. With it
                // they stay strings, are stored as written, and are parsed only when read as a
                // date.
                reader.DateParseHandling = DateParseHandling.None;
                // JObject.Load requires the text to start with an object; an array or a bare value
                // at the top throws. The map is not cleared first, so properties the JSON does not
                // name are left as they were.
                ReadObject(JObject.Load(reader), map);
            }
        }

        /// <summary>
        /// Reads a JSON object from the stream's current position into the map.
        /// </summary>
        public static void ReadJSON(this Stream stream, IPropertyMap map)
        {
            // The text is read from the current position to the end and decoded as UTF-8. The
            // reader is not disposed, so the caller's stream stays open.
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            ReadJSONString(reader.ReadToEnd(), map);
        }

        private static void ReadObject(JObject json, IPropertyMap map)
        {
            foreach (JProperty prop in json.Properties())
            {
                JToken token = prop.Value;
                string name = prop.Name;
                switch (token.Type)
                {
                    case JTokenType.Object:
                        ReadObject((JObject)token, map.SetNewPropertyMap(name));
                        break;
                    case JTokenType.Array:
                        ReadArray((JArray)token, map.SetNewPropertyList(name));
                        break;
                    case JTokenType.Boolean:
                        map.SetBool(name, (bool)token);
                        break;
                    case JTokenType.Integer:
                        // Every JSON integer is stored as long, so 5 becomes long 5, not int.
                        map.SetLong(name, (long)token);
                        break;
                    case JTokenType.Float:
                        // A number with a fraction or exponent, such as 1.0, is a Float token and
                        // is stored as double even though its value is whole.
                        map.SetDouble(name, (double)token);
                        break;
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        map.SetNull(name);
                        break;
                    // The remaining tokens, which for JSON text are strings, are stored as
                    // strings; Base64 and date strings are converted only when read as binary or
                    // date.
                    default:
                        map.SetString(name, (string)token);
                        break;
                }
            }
        }

        private static void ReadArray(JArray json, IPropertyList list)
        {
            // The list has just been created by SetNewPropertyList or AddNewPropertyList, so items
            // are only appended.
            foreach (JToken token in json)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        ReadObject((JObject)token, list.AddNewPropertyMap());
                        break;
                    case JTokenType.Array:
                        ReadArray((JArray)token, list.AddNewPropertyList());
                        break;
                    case JTokenType.Boolean:
                        list.AddBool((bool)token);
                        break;
                    case JTokenType.Integer:
                        list.AddLong((long)token);
                        break;
                    case JTokenType.Float:
                        list.AddDouble((double)token);
                        break;
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        // A null item is still added, so later items keep the same indexes they
                        // have in the JSON array.
                        list.AddString(null);
                        break;
                    default:
                        list.AddString((string)token);
                        break;
                }
            }
        }
    }
}
