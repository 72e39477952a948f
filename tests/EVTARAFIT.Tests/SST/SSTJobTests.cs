/*
 * Exercises the property containers and the object serializer through xUnit facts. Each test
 * builds a PropertyMap, IndexedPropertyMap or JSONPropertyMap, writes typed values and nested maps
 * and lists into it, and reads them back through typed getters, indexers, enumeration and
 * CopyFrom. One fact drives MCOSSTSerializer through Serialize and the JSON getters, then back
 * through the JSON setters and Deserialize, and asserts that calls made in the wrong state throw.
 * Order and Line are mapped fixtures: MapTo writes their fields and a constructor taking
 * IObjectMap reads the same keys back, while VersionMapper handles the Version field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using Newtonsoft.Json.Linq;
using Xunit;

#pragma warning disable 612, 618 // JSONPropertyMap / JSONPropertyList are marked [Obsolete]

namespace EVTARAFIT.Tests.SST
{
    public class SSTJobTests
    {
        /// <summary>
        /// Carries a non-zero offset and milliseconds, so date round trips must keep both;
        /// SSTRuleTests reuses it and also checks its Offset.
        /// </summary>
        internal static readonly DateTimeOffset When = new DateTimeOffset(2021, 3, 4, 5, 6, 7, 890, TimeSpan.FromHours(2));

        /// <summary>
        /// Writes one value of every simple type plus a nested map and list, then checks typed
        /// reads, defaults for missing keys, enumeration, deep copies and copying from a
        /// JSON-backed map.
        /// </summary>
        [Fact]
        public void PropertyMap_PropertyList_SetGetEverySimpleType_NestedMapsListsCopyFromEnumeration()
        {
            var map = new PropertyMap();
            map.SetBool("b", true);
            map.SetInt("i", 42);
            // 1L << 40 is 1099511627776, beyond int range, so it can only be held as a long.
            map.SetLong("l", 1L << 40);
            map.SetDouble("d", 2.5);
            map.SetString("s", "text");
            map.SetDate("t", When);
            map.SetBinary("x", new byte[] { 1, 2, 3 });
            map.SetNull("n");
            var child = map.SetNewPropertyMap("child");
            child.SetString("name", "inner");
            var list = map.SetNewPropertyList("list");
            list.AddInt(7);
            list.AddString("seven");
            list.AddNewPropertyMap().SetInt("deep", 9);
            // Inserted at index 0 after three adds, which shifts the int, string and nested map to
            // indexes 1, 2 and 3 as read below.
            list.InsertBool(0, true);
            list.AddDate(When);
            list.AddBinary(new byte[] { 4 });
            list.AddLong(5L);
            list.AddDouble(0.5);

            Assert.True(map.GetBool("b"));
            Assert.Equal(42, map.GetInt("i"));
            Assert.Equal(1L << 40, map.GetLong("l"));
            Assert.Equal(2.5, map.GetDouble("d"));
            Assert.Equal("text", map.GetString("s"));
            Assert.Equal(When, map.GetDate("t"));
            Assert.Equal(new byte[] { 1, 2, 3 }, map.GetBinary("x"));
            // A property set to null is still present: IsNull and HasProperty both hold for it.
            Assert.True(map.IsNull("n") && map.HasProperty("n"));
            // Assert.Same requires the getter to return the very map SetNewPropertyMap handed out,
            // so edits through either reference are shared.
            Assert.Same(child, map.GetPropertyMap("child"));
            Assert.Equal("inner", map.GetPropertyMap("child").GetString("name"));
            Assert.Equal(SSTType.PropertyMap, map.GetPropertyType("child"));
            Assert.Equal(SSTType.PropertyList, map.GetPropertyType("list"));
            Assert.Equal(SSTType.Date, map.GetPropertyType("t"));

            // Missing keys read as the type's default.
            Assert.Equal(0, map.GetInt("missing"));
            Assert.False(map.GetBool("missing"));
            Assert.Null(map.GetString("missing"));
            Assert.Equal(default(DateTimeOffset), map.GetDate("missing"));
            Assert.Equal(SSTType.Unknown, map.GetPropertyType("missing"));

            var l = map.GetPropertyList("list");
            Assert.Same(list, l);
            // Eight items: the inserted bool plus the seven Add calls.
            Assert.Equal(8, l.Count);
            Assert.True(l.GetBool(0));
            Assert.Equal(7, l.GetInt(1));
            Assert.Equal("seven", l.GetString(2));
            Assert.Equal(9, l.GetPropertyMap(3).GetInt("deep"));
            Assert.Equal(When, l.GetDate(4));
            Assert.Equal(new byte[] { 4 }, l.GetBinary(5));
            Assert.Equal(5L, l.GetLong(6));
            Assert.Equal(0.5, l.GetDouble(7));
            // Removing the leading bool shifts every item down one, so the int 7 is now at index 0
            // and the nested map moves from 3 to 2; the copy checks below rely on that index.
            l.RemoveAt(0);
            Assert.Equal(SSTType.Int, l.GetPropertyType(0));

            // Enumeration hands out wrapped nested maps and lists, never the internal containers.
            var entries = map.ToDictionary(e => e.Name);
            // Ten names: b, i, l, d, s, t, x, n, child and list.
            Assert.Equal(10, entries.Count);
            Assert.Equal(SSTType.PropertyMap, entries["child"].Type);
            Assert.IsAssignableFrom<IPropertyMap>(entries["child"].Value);
            Assert.IsAssignableFrom<IPropertyList>(entries["list"].Value);
            // The null entry reports Unknown, the same type a missing key reports.
            Assert.Equal(SSTType.Unknown, entries["n"].Type);
            // After the RemoveAt, index 2 of the list's enumeration is the nested map.
            var listEntries = l.ToList();
            Assert.Equal(SSTType.PropertyMap, listEntries[2].Type);
            Assert.IsAssignableFrom<IPropertyMap>(listEntries[2].Value);

            // CopyFrom replaces the content; nested containers are copied at every depth.
            var copy = new PropertyMap();
            copy.SetString("old", "gone");
            copy.CopyFrom(map);
            Assert.False(copy.HasProperty("old"));
            Assert.Equal(map.PropertyCount, copy.PropertyCount);
            copy.GetPropertyMap("child").SetString("name", "changed");
            Assert.Equal("inner", map.GetPropertyMap("child").GetString("name"));
            // Index 2 is the nested map after the RemoveAt; writing 10 into the copy must leave
            // the source's 9.
            copy.GetPropertyList("list").GetPropertyMap(2).SetInt("deep", 10);
            Assert.Equal(9, l.GetPropertyMap(2).GetInt("deep"));

            // Adds a list inside the list's nested map, so the list CopyFrom below is checked at a
            // third level of nesting.
            l.GetPropertyMap(2).SetNewPropertyList("inner");
            var listCopy = new PropertyList();
            listCopy.CopyFrom(l);
            Assert.Equal(l.Count, listCopy.Count);
            Assert.Equal("seven", listCopy.GetString(1));
            listCopy.GetPropertyMap(2).GetPropertyList("inner").AddInt(1);
            Assert.Equal(0, l.GetPropertyMap(2).GetPropertyList("inner").Count);

            // A source of another implementation goes through SSTUtils.Copy.
            var fromJson = new PropertyMap();
            // The test reads a with GetLong, matching the Long type that JSON integers report in
            // the JSON test below.
            fromJson.CopyFrom(new JSONPropertyMap(JObject.Parse("{\"a\":1,\"o\":{\"k\":[true,\"v\"]}}")));
            Assert.Equal(1L, fromJson.GetLong("a"));
            Assert.Equal("v", fromJson.GetPropertyMap("o").GetPropertyList("k").GetString(1));
        }

        /// <summary>
        /// Checks that the object indexers return stored simple values, null for a missing key, and
        /// the same Indexed wrapper instance on each read of a nested container.
        /// </summary>
        [Fact]
        public void IndexedPropertyMap_IndexedPropertyList_ObjectIndexerOverNestedMapsAndLists()
        {
            var map = new IndexedPropertyMap();
            map["i"] = 3;
            map["s"] = "three";
            // The fluent chain works because SetNewPropertyMap and SetNewPropertyList return the
            // new containers; the cast below relies on the nested list being an
            // IndexedPropertyList.
            map.SetNewPropertyMap("child")
                .SetNewPropertyList("list")
                .AddInt(1);
            var list = (IndexedPropertyList)map.GetPropertyMap("child").GetPropertyList("list");
            list.AddString("two");
            // Overwrites the 1 added by the chain, so index 0 reads 10.
            list[0] = 10;

            Assert.Equal(3, map["i"]);
            Assert.Equal("three", map["s"]);
            Assert.Null(map["missing"]);
            var child = Assert.IsType<IndexedPropertyMap>(map["child"]);
            Assert.Same(child, map["child"]);
            var nestedList = Assert.IsType<IndexedPropertyList>(child["list"]);
            Assert.Same(list, nestedList);
            Assert.Equal(10, nestedList[0]);
            Assert.Equal("two", nestedList[1]);
            var grand = nestedList.AddNewPropertyMap();
            Assert.IsType<IndexedPropertyMap>(nestedList[2]);
            Assert.Same(grand, nestedList[2]);

            // Only simple values can be assigned through the indexers.
            Assert.Throws<NotSupportedException>(() => map["m"] = new IndexedPropertyMap());
            Assert.Throws<NotSupportedException>(() => nestedList[0] = new IndexedPropertyList());
            // An arbitrary object with no SST type is refused in the same way as a container.
            Assert.Throws<NotSupportedException>(() => map["u"] = new object());
        }

        /// <summary>
        /// Checks that the JSON wrappers read from the wrapped JObject and JArray and write through
        /// to them, including nested objects and arrays.
        /// </summary>
        [Fact]
        public void JSONPropertyMap_JSONPropertyList_OverJObjectAndJArray()
        {
            var json = JObject.Parse("{\"n\":5,\"s\":\"x\",\"z\":null,\"o\":{\"k\":true},\"a\":[1,\"two\",{\"q\":2.5},[3]]}");
            var map = new JSONPropertyMap(json);

            Assert.Equal(5L, map.GetLong("n"));
            Assert.Equal("x", map.GetString("s"));
            // A JSON null counts as null, yet HasProperty is false for it, unlike a null set in a
            // PropertyMap.
            Assert.True(map.IsNull("z"));
            Assert.False(map.HasProperty("z"));
            Assert.True(map.GetPropertyMap("o").GetBool("k"));
            // Repeated gets return the same wrapper instance.
            Assert.Same(map.GetPropertyMap("o"), map.GetPropertyMap("o"));
            Assert.Equal(SSTType.PropertyList, map.GetPropertyType("a"));
            var list = map.GetPropertyList("a");
            Assert.Equal(4, list.Count);
            Assert.Equal(1L, list.GetLong(0));
            Assert.Equal("two", list.GetString(1));
            Assert.Equal(2.5, list.GetPropertyMap(2).GetDouble("q"));
            Assert.Equal(3L, list.GetPropertyList(3).GetLong(0));
            // Names follow the order of the JSON document.
            Assert.Equal(new[] { "n", "s", "z", "o", "a" }, map.PropertyNames.ToArray());

            // Writes go to the wrapped JObject / JArray.
            map.SetInt("i", 7);
            map.SetDate("t", When);
            map.SetBinary("b", new byte[] { 9 });
            map.SetNewPropertyMap("new").SetString("k", "v");
            list.AddInt(4);
            // InsertString at 0 shifts the four original items and the added 4 up one, so
            // SetNull(1) replaces the former 1 and the 4 ends at index 5.
            list.InsertString(0, "first");
            list.SetNull(1);
            Assert.Equal(7, (int)json["i"]);
            Assert.Equal(7, map.GetInt("i"));
            Assert.Equal(When, map.GetDate("t"));
            Assert.Equal(new byte[] { 9 }, map.GetBinary("b"));
            Assert.Equal("v", (string)json["new"]["k"]);
            Assert.Equal("first", (string)json["a"][0]);
            Assert.True(list.IsNull(1));
            Assert.Equal(4, (int)json["a"][5]);

            var entries = map.ToDictionary(e => e.Name);
            Assert.Equal(SSTType.PropertyMap, entries["o"].Type);
            // n was parsed from a JSON integer, so it enumerates as Long rather than Int.
            Assert.Equal(SSTType.Long, entries["n"].Type);
            Assert.Equal(SSTType.Unknown, entries["z"].Type);

            // The compact output proves that a nested list was appended to an empty JArray as a
            // real JSON array.
            var array = new JArray();
            new JSONPropertyList(array).AddNewPropertyList().AddBool(false);
            Assert.Equal("[[false]]", array.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// Checks the serializer's state rules: on a fresh instance the getters and Deserialize
        /// throw InvalidOperationException, Deserialize throws after Serialize, and GetRawJSON
        /// throws after SetRawJSON.
        /// </summary>
        [Fact]
        public void MCOSSTSerializer_MappableAndMapperObject_RoundTripFromRawAndCompressedJSON_OutOfOrderThrows()
        {
            // Version does not implement IObjectMappable, so it needs this mapper keyed by its
            // type.
            var mappers = new Dictionary<Type, IObjectMapper> { { typeof(Version), new VersionMapper() } };
            var order = new Order
            {
                Id = 12,
                Total = 99.5,
                Placed = When,
                Notes = "rush",
                Blob = new byte[] { 0, 255 },
                Version = new Version(1, 2, 3),
                Lines = new[] { new Line { Sku = "A", Qty = 1 }, null, new Line { Sku = "B", Qty = 3 } },
            };

            var fresh = new MCOSSTSerializer();
            Assert.Throws<InvalidOperationException>(() => fresh.GetRawJSON(false));
            Assert.Throws<InvalidOperationException>(() => fresh.GetCompressedBase64JSON());
            Assert.Throws<InvalidOperationException>(() => fresh.Deserialize<Order>(mappers));

            var ser = new MCOSSTSerializer();
            ser.Serialize(order, mappers);
            Assert.Throws<InvalidOperationException>(() => ser.Deserialize<Order>(mappers));
            string raw = ser.GetRawJSON(true);
            string compressed = ser.GetCompressedBase64JSON();
            // The expected text has a space after the colon, matching the formatting
            // GetRawJSON(true) produces.
            Assert.Contains("\"Sku\": \"A\"", raw);

            var fromRaw = new MCOSSTSerializer();
            fromRaw.SetRawJSON(raw);
            // A serializer loaded with SetRawJSON still refuses GetRawJSON.
            Assert.Throws<InvalidOperationException>(() => fromRaw.GetRawJSON(false));
            AssertSameOrder(order, fromRaw.Deserialize<Order>(mappers));

            var fromCompressed = new MCOSSTSerializer();
            fromCompressed.SetCompressedBase64JSON(compressed);
            AssertSameOrder(order, fromCompressed.Deserialize<Order>(mappers));

            // Without the mapper the Version cannot be read back.
            Assert.Throws<MCOSSTException>(() => fromCompressed.Deserialize<Order>());
        }

        /// <summary>
        /// Compares every field; Lines is typed only as IEnumerable, so it is materialized once
        /// with ToArray, and the null middle line must come back as null.
        /// </summary>
        private static void AssertSameOrder(Order expected, Order actual)
        {
            Assert.Equal(expected.Id, actual.Id);
            Assert.Equal(expected.Total, actual.Total);
            Assert.Equal(expected.Placed, actual.Placed);
            Assert.Equal(expected.Notes, actual.Notes);
            Assert.Equal(expected.Blob, actual.Blob);
            Assert.Equal(expected.Version, actual.Version);
            var lines = actual.Lines.ToArray();
            Assert.Equal(3, lines.Length);
            Assert.Equal("A", lines[0].Sku);
            Assert.Null(lines[1]);
            Assert.Equal(3, lines[2].Qty);
        }

        /// <summary>
        /// Checks the typed IList views: PropertyList returns a cached ObjectListWrapper over its
        /// own storage that converts items on read, while JSONPropertyList returns pass-through
        /// views such as IntPropertyList that call its typed accessors.
        /// </summary>
        [Fact]
        public void TypedListViews_AsIntAsStringAsOthers_AndObjectListWrapper()
        {
            // PropertyList hands out ObjectListWrapper views over its storage list.
            var list = new PropertyList();
            IList<int> ints = list.AsIntList();
            Assert.IsType<ObjectListWrapper<int>>(ints);
            // Each call returns the same wrapper instance.
            Assert.Same(ints, list.AsIntList());
            ints.Add(1);
            ints.Add(2);
            // After Add 1, Add 2 and Insert(0, 0) the list is 0, 1, 2, and setting index 2 to 5
            // gives 0, 1, 5.
            ints.Insert(0, 0);
            ints[2] = 5;
            Assert.Equal(new[] { 0, 1, 5 }, ints.ToArray());
            Assert.Equal(5, list.GetInt(2));
            Assert.Equal(1, ints.IndexOf(1));
            // Removing 0 leaves 1 and 5, so Count is 2.
            Assert.True(ints.Remove(0));
            Assert.Equal(2, list.Count);
            list.AddLong(7L);
            // AddLong(7) lands at index 2 and the int view reads it as 7; the long and double
            // views read the same three items.
            Assert.Equal(7, ints[2]);
            Assert.Equal(new[] { 1L, 5L, 7L }, list.AsLongList().ToArray());
            Assert.Equal(new[] { 1.0, 5.0, 7.0 }, list.AsDoubleList().ToArray());
            var copy = new int[4];
            // CopyTo at offset 1 leaves copy[0] at its default 0 and writes 1, 5 and 7 after it.
            ints.CopyTo(copy, 1);
            Assert.Equal(new[] { 0, 1, 5, 7 }, copy);
            // The stored long is found as the int the indexer reads.
            Assert.True(ints.Contains(7));
            // Removing 7 leaves 1 and 5.
            Assert.True(ints.Remove(7));
            Assert.Equal(2, list.Count);

            var strings = new PropertyList().AsStringList();
            strings.Add("a");
            strings.Add("b");
            Assert.True(strings.Contains("b"));
            Assert.Equal("ab", string.Concat(strings));

            var wrapped = new List<object> { "true", false };
            // The bool wrapper converts the string "true" when it reads it.
            Assert.Equal(new[] { true, false }, new ObjectListWrapper<bool>(wrapped).ToArray());
            // A container element type is rejected at construction.
            Assert.Throws<NotSupportedException>(() => new ObjectListWrapper<IPropertyMap>(new List<object>()));

            // Other lists get the pass-through views over their typed accessors.
            var jlist = new JSONPropertyList();
            IList<int> jints = jlist.AsIntList();
            Assert.IsType<IntPropertyList>(jints);
            jints.Add(3);
            // Insert(0, 4) puts 4 before 3, then setting index 1 replaces 3 with 6, giving 4, 6.
            jints.Insert(0, 4);
            jints[1] = 6;
            // The pass-through views enumerate through PropertyListEnumerator (CopyTo is not backed).
            Assert.Equal("4,6", string.Join(",", jints));
            IList<string> jstrings = jlist.AsStringList();
            Assert.IsType<StringPropertyList>(jstrings);
            jstrings.Add("s");
            // The string view shares storage with the int view, so "s" is the third item.
            Assert.Equal("s", jstrings[2]);
            Assert.Equal(3, jstrings.Count);
            jlist.AsBoolList().Add(true);
            Assert.True(jlist.GetBool(3));
            jlist.AsBinaryList().Add(new byte[] { 8 });
            // Items so far are 4, 6, "s", true and the bytes, so the bytes sit at index 4; the
            // long and double added next land at 5 and 6.
            Assert.Equal(new byte[] { 8 }, jlist.AsBinaryList()[4]);
            jlist.AsLongList().Add(9L);
            jlist.AsDoubleList().Add(1.5);
            Assert.Equal(1.5, jlist.AsDoubleList()[6]);
            Assert.Equal(9L, jlist.AsLongList()[5]);
            // Removing the leading 4 moves 6 to index 0.
            jstrings.RemoveAt(0);
            Assert.Equal(6, jints[0]);
            // Clear on one view empties the whole underlying list, whatever the item types.
            jints.Clear();
            Assert.Equal(0, jlist.Count);
        }
    }

    /// <summary>
    /// MapTo writes Sku and Qty and the IObjectMap constructor reads the same keys back; the
    /// parameterless constructor lets the tests build instances directly.
    /// </summary>
    public class Line : IObjectMappable
    {
        public string Sku;
        public int Qty;

        public Line() { }

        public Line(IObjectMap data)
        {
            Sku = data.GetString("Sku");
            Qty = data.GetInt("Qty");
        }

        public void MapTo(IObjectMap data)
        {
            data.SetString("Sku", Sku);
            data.SetInt("Qty", Qty);
        }
    }

    /// <summary>
    /// Version goes through SetObject and GetObject, which need a mapper, and Lines through
    /// SetCollection and GetCollection, so each Line is handled by its own MapTo and constructor;
    /// the keys written and read must match.
    /// </summary>
    public class Order : IObjectMappable
    {
        public int Id;
        public double Total;
        public DateTimeOffset Placed;
        public string Notes;
        public byte[] Blob;
        public Version Version;
        public IEnumerable<Line> Lines;

        public Order() { }

        public Order(IObjectMap data)
        {
            Id = data.GetInt("Id");
            Total = data.GetDouble("Total");
            Placed = data.GetDate("Placed");
            Notes = data.GetString("Notes");
            Blob = data.GetBinary("Blob");
            Version = data.GetObject<Version>("Version");
            Lines = data.GetCollection<Line>("Lines");
        }

        public void MapTo(IObjectMap data)
        {
            data.SetInt("Id", Id);
            data.SetDouble("Total", Total);
            data.SetDate("Placed", Placed);
            data.SetString("Notes", Notes);
            data.SetBinary("Blob", Blob);
            data.SetObject("Version", Version);
            data.SetCollection("Lines", Lines);
        }
    }

    /// <summary>
    /// Stores a Version as its string form under Text and parses it back; the cast goes through
    /// object because T is generic, and CanMapType accepts only Version.
    /// </summary>
    public class VersionMapper : IObjectMapper
    {
        public T GetObject<T>(IObjectMap source)
        {
            return (T)(object)new Version(source.GetString("Text"));
        }

        public void PutObject(object source, IObjectMap dest)
        {
            dest.SetString("Text", source.ToString());
        }

        public bool CanMapType(Type type)
        {
            return type == typeof(Version);
        }
    }
}
