/*
 * Covers the rules beneath the property containers: the CanGet answers of each converter, how
 * SSTUtils writes and reads JSON for every simple type, how values are classified and converted
 * with defaults on failure, how ObjectMap wraps mapping errors in MCOSSTException, and how the
 * internal WeakReferenceDictionary keeps keys apart. Each fact builds its own containers.
 * OptionalPart, NoMapConstructor and AnyMapper are fixtures for the ObjectMap error paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using Newtonsoft.Json.Linq;
using Xunit;

#pragma warning disable 612, 618 // JSONPropertyMap is marked [Obsolete]

namespace EVTARAFIT.Tests.SST
{
    public class SSTRuleTests
    {
        /// <summary>
        /// Pairs each CanGet answer with what the matching Get returns, across PropertyMap,
        /// IndexedPropertyMap and JSONPropertyMap.
        /// </summary>
        [Fact]
        public void Converters_CanGetAnswers_AgreeWithWhatGetReturns()
        {
            // PureDotNetConverter (PropertyMap / PropertyList)
            var map = new PropertyMap();
            map.SetInt("i", 5);
            map.SetString("word", "abc");
            // As asserted below, AQID decodes to the bytes 1, 2, 3.
            map.SetString("b64", "AQID");
            map.SetString("num", "12");
            map.SetNull("null");
            map.SetNewPropertyMap("m");
            map.SetNewPropertyList("l");
            // An int can be read as int, long, double or string, but not as a date, binary or
            // container.
            Assert.True(map.CanGetInt("i") && map.CanGetLong("i") && map.CanGetDouble("i") && map.CanGetString("i"));
            Assert.False(map.CanGetDate("i") || map.CanGetBinary("i") || map.CanGetPropertyMap("i") || map.CanGetPropertyList("i"));
            Assert.False(map.CanGetInt("word"));
            Assert.False(map.CanGetBinary("word"));
            Assert.True(map.CanGetBinary("b64"));
            Assert.Equal(new byte[] { 1, 2, 3 }, map.GetBinary("b64"));
            Assert.True(map.CanGetInt("num"));
            Assert.Equal(12, map.GetInt("num"));
            // Neither a stored null nor a missing key can be got.
            Assert.False(map.CanGetString("null") || map.CanGetInt("missing"));
            Assert.True(map.CanGetPropertyMap("m") && !map.CanGetPropertyList("m") && !map.CanGetString("m"));
            Assert.True(map.CanGetPropertyList("l") && !map.CanGetPropertyMap("l"));

            var list = map.GetPropertyList("l");
            list.AddString("AQID");
            Assert.True(list.CanGetBinary(0));
            // The list holds one item, so indexes 1 and -1 are out of range and answer false
            // rather than throwing.
            Assert.False(list.CanGetInt(0) || list.CanGetInt(1) || list.CanGetInt(-1));
            // A Base64 string is not taken as a date.
            Assert.False(list.CanGetDate(0));

            // IndexedPureDotNetConverter decides scalars by a trial ChangeType; a Base64 string
            // reads as binary.
            var indexed = new IndexedPropertyMap();
            indexed["num"] = "12";
            indexed["word"] = "abc";
            indexed["b64"] = "AQID";
            Assert.True(indexed.CanGetInt("num"));
            Assert.True(indexed.CanGetBinary("b64"));
            Assert.Equal(new byte[] { 1, 2, 3 }, indexed.GetBinary("b64"));
            Assert.False(indexed.CanGetInt("word") || indexed.CanGetBinary("word"));
            // SetNewPropertyMap returns a non-null map that then answers CanGetPropertyMap.
            Assert.True(indexed.SetNewPropertyMap("m") != null && indexed.CanGetPropertyMap("m"));

            // NewtonsoftConverter answers from the token's shape; a JSON null cannot be got.
            var json = new JSONPropertyMap(JObject.Parse("{\"s\":\"x\",\"n\":null,\"o\":{},\"a\":[]}"));
            Assert.True(json.CanGetString("s"));
            Assert.False(json.CanGetPropertyMap("s"));
            Assert.False(json.CanGetString("n"));
            Assert.True(json.CanGetPropertyMap("o") && !json.CanGetPropertyList("o"));
            Assert.True(json.CanGetPropertyList("a") && !json.CanGetString("a"));
            Assert.False(json.CanGetString("missing"));
        }

        /// <summary>
        /// Writes every simple type in maps and lists as compact and as readable JSON, reads both
        /// back, then reads through a stream with a byte order mark and copies into another map.
        /// </summary>
        [Fact]
        public void Json_WriteAndRead_EverySimpleTypeInMapsAndLists()
        {
            var map = new PropertyMap();
            map.SetBool("b", true);
            map.SetInt("i", -42);
            map.SetLong("l", long.MaxValue);
            map.SetDouble("d", 0.125);
            map.SetString("s", "q\"uote\u00e9");
            map.SetDate("t", SSTJobTests.When);
            map.SetBinary("x", new byte[] { 1, 2, 3 });
            map.SetNull("n");
            // A string that looks like an ISO date, used to check that reading does not turn it
            // into a date.
            map.SetString("iso", "2021-03-04T05:06:07Z");
            var list = map.SetNewPropertyMap("m").SetNewPropertyList("list");
            list.AddBool(false);
            list.AddInt(1);
            list.AddLong(2L);
            list.AddDouble(1.5);
            list.AddString("s");
            list.AddDate(SSTJobTests.When);
            list.AddBinary(new byte[] { 255 });
            list.AddNewPropertyList().AddInt(3);

            var compact = new StringBuilder();
            SSTUtils.WriteJSON(map, compact, false);
            var readable = new StringBuilder();
            SSTUtils.WriteJSON(map, readable, true);
            // Compact output keeps insertion order with no spaces and writes long.MaxValue as an
            // exact integer.
            Assert.StartsWith("{\"b\":true,\"i\":-42,\"l\":9223372036854775807,\"d\":0.125,", compact.ToString());
            Assert.Contains("\"x\":\"AQID\"", compact.ToString());
            Assert.Contains("\"n\":null", compact.ToString());
            Assert.Contains(Environment.NewLine, readable.ToString());

            foreach (var text in new[] { compact.ToString(), readable.ToString() })
            {
                var back = new PropertyMap();
                SSTUtils.ReadJSONString(text, back);
                Assert.True(back.GetBool("b"));
                Assert.Equal(-42, back.GetInt("i"));
                // Integers read from JSON come back typed Long even though -42 was set as an Int.
                Assert.Equal(SSTType.Long, back.GetPropertyType("i"));
                Assert.Equal(long.MaxValue, back.GetLong("l"));
                Assert.Equal(0.125, back.GetDouble("d"));
                Assert.Equal("q\"uote\u00e9", back.GetString("s"));
                Assert.Equal(SSTJobTests.When, back.GetDate("t"));
                // Checked separately because DateTimeOffset equality compares only the instant,
                // not the offset.
                Assert.Equal(SSTJobTests.When.Offset, back.GetDate("t").Offset);
                Assert.Equal(new byte[] { 1, 2, 3 }, back.GetBinary("x"));
                Assert.True(back.IsNull("n"));
                // Date-like strings stay strings; dates are parsed when read as dates.
                Assert.Equal("2021-03-04T05:06:07Z", back.GetString("iso"));
                Assert.True(back.CanGetDate("t"));
                var l = back.GetPropertyMap("m").GetPropertyList("list");
                Assert.Equal(8, l.Count);
                Assert.False(l.GetBool(0));
                Assert.Equal(1, l.GetInt(1));
                Assert.Equal(2L, l.GetLong(2));
                Assert.Equal(1.5, l.GetDouble(3));
                Assert.Equal("s", l.GetString(4));
                Assert.Equal(SSTJobTests.When, l.GetDate(5));
                Assert.Equal(new byte[] { 255 }, l.GetBinary(6));
                Assert.Equal(3, l.GetPropertyList(7).GetInt(0));
            }

            // Stream.ReadJSON (UTF-8 with a BOM, as files carry) and the Copy extension into another map.
            var fromStream = new PropertyMap();
            // GetPreamble of a UTF8Encoding created with true is the byte order mark, written
            // ahead of the body.
            var bytes = new UTF8Encoding(true).GetPreamble();
            using (var ms = new MemoryStream())
            {
                ms.Write(bytes, 0, bytes.Length);
                var body = Encoding.UTF8.GetBytes(compact.ToString());
                ms.Write(body, 0, body.Length);
                // Rewinds so ReadJSON starts at the mark.
                ms.Position = 0;
                ms.ReadJSON(fromStream);
            }
            var dest = new PropertyMap();
            dest.SetString("stale", "x");
            // Copy replaces dest's content, dropping stale, and copies nested lists, so the change
            // to 99 stays in dest.
            fromStream.Copy(dest);
            Assert.False(dest.HasProperty("stale"));
            Assert.Equal("q\"uote\u00e9", dest.GetString("s"));
            dest.GetPropertyMap("m").GetPropertyList("list").GetPropertyList(7).SetInt(0, 99);
            Assert.Equal(3, fromStream.GetPropertyMap("m").GetPropertyList("list").GetPropertyList(7).GetInt(0));
            var again = new StringBuilder();
            SSTUtils.WriteJSON(dest, again, false);
            // Re-serialising dest must give the original compact text with only the nested [3]
            // turned into [99], so the copy kept both order and values.
            Assert.Equal(compact.ToString().Replace("[3]", "[99]"), again.ToString());
        }

        /// <summary>
        /// Checks type classification and that failed conversions in ObjectListWrapper and
        /// PropertyList give the type's default instead of throwing.
        /// </summary>
        [Fact]
        public void SimpleTypeRules_ClassificationAndConversionFailuresGiveDefaults()
        {
            Assert.Equal(SSTType.Unknown, SSTUtils.GetSSTType((object)null));
            // float has no SST type and classifies as Unknown.
            Assert.Equal(SSTType.Unknown, SSTUtils.GetSSTType(typeof(float)));
            // A Dictionary<string, object> classifies as a map.
            Assert.Equal(SSTType.PropertyMap, SSTUtils.GetSSTType(new Dictionary<string, object>()));
            Assert.Equal(SSTType.PropertyList, SSTUtils.GetSSTType(typeof(IPropertyList)));
            Assert.False(SSTUtils.IsSimpleType(SSTType.PropertyList) || SSTUtils.IsSimpleType(SSTType.Unknown));
            Assert.True(SSTUtils.IsSimpleType(SSTType.Binary));

            // ObjectListWrapper converts items of another type; a failed conversion yields default(T).
            var ints = new ObjectListWrapper<int>(new List<object> { "12", "x", long.MaxValue, 3.0, null });
            // "12" parses to 12 and 3.0 converts to 3, while "x" fails, long.MaxValue overflows
            // int and null has no value, so those three give 0.
            Assert.Equal(new[] { 12, 0, 0, 3, 0 }, new List<int>(ints));
            var bins = new ObjectListWrapper<byte[]>(new List<object> { "AQID", "not base64!" });
            Assert.Equal(new byte[] { 1, 2, 3 }, bins[0]);
            // Invalid Base64 gives null, the default for byte[].
            Assert.Null(bins[1]);
            var dates = new ObjectListWrapper<DateTimeOffset>(new List<object> { "2021-03-04T05:06:07.89+02:00" });
            // The string holds the same instant and offset as When, so it parses equal.
            Assert.Equal(SSTJobTests.When, dates[0]);

            // A stored null reads as the default in lists too.
            var list = new PropertyList();
            list.AddString(null);
            Assert.True(list.IsNull(0));
            Assert.Equal(0, list.GetInt(0));
            Assert.Equal(SSTType.Unknown, list.GetPropertyType(0));
        }

        /// <summary>
        /// Checks that ObjectMap wraps mapping failures in MCOSSTException, accepts null objects
        /// and collections, and keeps working after a failure.
        /// </summary>
        [Fact]
        public void ObjectMap_ErrorPaths_WrapInMCOSSTExceptionAndRecover()
        {
            // The mapper registered under Uri answers false to CanMapType for Uri, and the
            // constructor throws MCOSSTException for this dictionary.
            Assert.Throws<MCOSSTException>(() => new ObjectMap(new PropertyMap(),
                new Dictionary<Type, IObjectMapper> { { typeof(Uri), new VersionMapper() } }));
            Assert.Throws<ArgumentNullException>(() => new MCOSSTSerializer().Serialize(null));

            var data = new PropertyMap();
            var map = new ObjectMap(data);
            // No mapper for Version and it is not IObjectMappable.
            Assert.Throws<MCOSSTException>(() => map.SetObject("v", new Version(1, 0)));
            // Writes of a null object and a null collection are accepted and read back as null
            // below.
            map.SetObject("line", new Line { Sku = "A", Qty = 2 });
            map.SetObject("none", null);
            map.SetCollection<Line>("nolines", null);

            // The message names the missing key.
            var missing = Assert.Throws<MCOSSTException>(() => map.GetObject<Line>("absent"));
            Assert.Contains("absent", missing.Message);
            // After a failure the nesting counter is reset, so the next top-level call works and
            // its failures are wrapped again.
            Assert.Equal(2, map.GetObject<Line>("line").Qty);
            Assert.Null(map.GetObject<Line>("none"));
            Assert.Null(map.GetCollection<Line>("nolines"));
            // Uri has no mapper here and does not implement IObjectMappable; the message names the
            // type.
            var wrapped = Assert.Throws<MCOSSTException>(() => map.GetObject<Uri>("line"));
            Assert.Contains("Uri", wrapped.Message);
            // NoMapConstructor implements IObjectMappable but has no constructor taking
            // IObjectMap, so reading it fails.
            Assert.Throws<MCOSSTException>(() => map.GetObject<NoMapConstructor>("line"));
            // line holds a map, not a list, so reading it as a collection fails.
            Assert.Throws<MCOSSTException>(() => map.GetCollection<Line>("line"));

            // A nested miss that the reader catches leaves the counter where it was.
            data.SetNewPropertyMap("opt");
            data.SetNewPropertyMap("bad").SetBool("fail", true);
            // opt has no part key; OptionalPart's constructor catches the inner failure and Part
            // stays null.
            Assert.Null(map.GetObject<OptionalPart>("opt").Part);
            // bad has fail set, so after its caught miss the constructor throws
            // InvalidOperationException, which ObjectMap wraps.
            Assert.Throws<MCOSSTException>(() => map.GetObject<OptionalPart>("bad"));

            // A mapper keyed at a base type writes derived objects.
            var baseKeyed = new ObjectMap(new PropertyMap(), new Dictionary<Type, IObjectMapper> { { typeof(object), new AnyMapper() } });
            baseKeyed.SetObject("v", new Version(4, 5));
            // AnyMapper wrote the Version's ToString, 4.5, under Text in a nested map.
            Assert.Equal("4.5", baseKeyed.GetPropertyMap("v").GetString("Text"));
        }

        /// <summary>
        /// Reaches the internal WeakReferenceDictionary by reflection and checks that boxed 1, 1L
        /// and 1u, which share a hash code, stay three separate keys.
        /// </summary>
        [Fact]
        public void ConverterWrapperCache_WeakReferenceDictionary_KeysSharingAHashCodeKeepOwnEntries()
        {
            var type = typeof(PropertyMap).Assembly.GetType("EVTARA.FIT.SST.WeakReferenceDictionary`2");
            var dict = (IDictionary<object, object>)Activator.CreateInstance(type.MakeGenericType(typeof(object), typeof(object)));
            object one = 1, oneLong = 1L, oneUnsigned = 1u;
            dict.Add(one, "int");
            object value;
            // Boxed 1L does not equal boxed int 1, so the lookup misses despite the shared hash.
            Assert.False(dict.TryGetValue(oneLong, out value) || dict.ContainsKey(oneLong));
            Assert.False(dict.Remove(oneLong));
            // The indexer adds a new entry when the key is absent.
            dict[oneLong] = "long";
            dict.Add(oneUnsigned, "uint");
            Assert.Equal("int", dict[one]);
            Assert.Equal("long", dict[oneLong]);
            Assert.Equal(3, dict.Count);
        }

        /// <summary>
        /// Swallows a failed read of part so Part can stay null, then throws
        /// InvalidOperationException when the map has a fail key, letting the test tell a caught
        /// nested miss from a real failure.
        /// </summary>
        public class OptionalPart : IObjectMappable
        {
            public Line Part;

            public OptionalPart(IObjectMap data)
            {
                try
                {
                    Part = data.GetObject<Line>("part");
                }
                catch (MCOSSTException)
                {
                }
                if (data.HasProperty("fail"))
                    throw new InvalidOperationException();
            }

            public void MapTo(IObjectMap data)
            {
            }
        }

        /// <summary>
        /// Implements IObjectMappable without a constructor taking IObjectMap, so GetObject cannot
        /// build it.
        /// </summary>
        public class NoMapConstructor : IObjectMappable
        {
            public void MapTo(IObjectMap data)
            {
            }
        }

        /// <summary>
        /// Accepts every type and writes ToString under Text; GetObject returns default because the
        /// test only writes through it.
        /// </summary>
        public class AnyMapper : IObjectMapper
        {
            public T GetObject<T>(IObjectMap source)
            {
                return default(T);
            }

            public void PutObject(object source, IObjectMap dest)
            {
                dest.SetString("Text", source.ToString());
            }

            public bool CanMapType(Type type)
            {
                return true;
            }
        }
    }
}
