/*
 * Checks that circle and line overlays come back unchanged through three serialization paths:
 * BinaryFormatter through ISerializable, MCOSST through JSON text with
 * FrameworkTypeMappers.Mappers, and the FAST binary writer and reader. Each round trip compares
 * every stored field through AssertCircle and AssertLine, with colours compared as ARGB integers.
 * Version handling is tested in two ways: by editing the "Version" entry of an ObjectMap filled by
 * MapTo, and through StoredOverlay, which writes a hand-built field set that the formatter reads
 * back as a real overlay. A stored version above CurVersion must raise
 * IncompatibleFormatVersionException, while a 1.0 stream that holds a System.Drawing.Color must
 * still load.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.FFOS;
using EVTARA.FIT.SST.MCOSST;
using Xunit;
using Color = EVTARA.FIT.FiberChek.Graphix.Color;

namespace EVTARAFIT.Tests.FiberChek
{
    public class OverlayTests
    {
        /// <summary>
        /// A fixed ARGB value cast from uint; colours are compared through ToArgb, so a channel
        /// lost on the way, alpha included, fails the asserts.
        /// </summary>
        private static readonly Color Orange = Color.FromArgb(unchecked((int)0x80FF8010));
        private static readonly Color Teal = Color.FromArgb(unchecked((int)0xFF108080));

        [Fact]
        public void Overlays_RoundTripBinaryFormatterMcosstAndFast_NewerVersionThrows()
        {
            // Non-integral coordinates and a Description are set, so a path that rounds values or
            // drops the text fails.
            CircleOverlay circle = new CircleOverlay(12.5, 7.25, 4.5, 3, Orange);
            circle.Description = "core";
            LineOverlay line = new LineOverlay(0.1, 0.9, 0.2, 0.8, 2, Teal);
            line.Description = "axis";

            // BinaryFormatter (ISerializable)
            BinaryFormatter bf = new BinaryFormatter();
            // Both overlays go into one stream back to back. Reading them in the same order shows
            // that each object's data ends where the next one begins.
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, circle);
            bf.Serialize(ms, line);
            ms.Position = 0;
            AssertCircle(circle, (CircleOverlay)bf.Deserialize(ms));
            AssertLine(line, (LineOverlay)bf.Deserialize(ms));

            // MCOSST through JSON text, with the mappers its callers pass
            AssertCircle(circle, McosstRoundTrip(circle));
            AssertLine(line, McosstRoundTrip(line));

            // FAST: both written into one stream, read back in order, nothing left over
            ms = new MemoryStream();
            // FAST is called directly on the writer. Flush must come before rewinding so that
            // buffered bytes reach the MemoryStream.
            BinaryWriterEx writer = new BinaryWriterEx(ms);
            circle.FASTSerialize(writer);
            line.FASTSerialize(writer);
            writer.Flush();
            ms.Position = 0;
            BinaryReaderEx reader = new BinaryReaderEx(ms);
            AssertCircle(circle, new CircleOverlay(reader));
            AssertLine(line, new LineOverlay(reader));
            // Position equal to Length means the two reading constructors consumed exactly the
            // bytes the two FASTSerialize calls produced.
            Assert.Equal(ms.Length, ms.Position);

            // FAST without a Description: written as an empty string
            ms = new MemoryStream();
            writer = new BinaryWriterEx(ms);
            new LineOverlay(0.1, 0.9, 0.2, 0.8, 2, Teal).FASTSerialize(writer);
            // The circle is built with the parameterless constructor and an initializer, so
            // Description and PenColor stay unset. Reading it after the line checks that the
            // empty-description record did not shift the data that follows.
            new CircleOverlay { XCenter = 3, YCenter = 4, Radius = 5 }.FASTSerialize(writer);
            writer.Flush();
            ms.Position = 0;
            reader = new BinaryReaderEx(ms);
            Assert.Equal("", new LineOverlay(reader).Description);
            Assert.Equal(5, new CircleOverlay(reader).Radius);

            // newer stored version than CurVersion
            ObjectMap map = new ObjectMap(new PropertyMap(), FrameworkTypeMappers.Mappers);
            line.MapTo(map);
            map.SetObject("Version", new Version(1, 2));
            // The exception carries the overlay type, the version the code handles (CurVersion)
            // and the version it found; each is checked below.
            IncompatibleFormatVersionException ex = Assert.Throws<IncompatibleFormatVersionException>(() => new LineOverlay(map));
            Assert.Equal(typeof(LineOverlay), ex.FormattedType);
            Assert.Equal(LineOverlay.CurVersion, ex.CurrentVersion);
            Assert.Equal(new Version(1, 2), ex.IncompatibleVersion);
            map = new ObjectMap(new PropertyMap(), FrameworkTypeMappers.Mappers);
            circle.MapTo(map);
            // A stored 2.0 is refused for the circle, as 1.2 is for the line.
            map.SetObject("Version", new Version(2, 0));
            Assert.Throws<IncompatibleFormatVersionException>(() => new CircleOverlay(map));
        }

        [Fact]
        public void BinaryFormatter_Pre11DrawingColor_ConvertedKeepingAlpha_AndResavedInCurrentFormat()
        {
            // FromArgb(alpha, r, g, b) with alpha 0x40, so a conversion that forced full opacity
            // would change ToArgb.
            System.Drawing.Color old = System.Drawing.Color.FromArgb(0x40, 10, 20, 30);
            foreach (Type target in new[] { typeof(CircleOverlay), typeof(LineOverlay) })
            {
                // StoredOverlay writes a version 1.0 record whose PenColor is a
                // System.Drawing.Color, and the formatter builds the target overlay type from it.
                object loaded = Reserialize(new StoredOverlay(target, new Version(1, 0), old));
                // saving a loaded overlay again writes CurVersion with the Graphix colour
                object again = Reserialize(loaded);
                foreach (object o in new[] { loaded, again })
                {
                    Color pen = o is CircleOverlay ? ((CircleOverlay)o).PenColor : ((LineOverlay)o).PenColor;
                    Assert.Equal(old.ToArgb(), pen.ToArgb());
                }
            }
        }

        [Fact]
        public void BinaryFormatter_NewerStoredVersion_RefusedForBothShapes()
        {
            foreach (Type target in new[] { typeof(CircleOverlay), typeof(LineOverlay) })
            {
                // BinaryFormatter can wrap an exception thrown during deserialization, so the loop
                // walks InnerException until it finds the version exception or runs out.
                Exception ex = Record.Exception(() => Reserialize(new StoredOverlay(target, new Version(1, 2), Teal)));
                while (ex != null && !(ex is IncompatibleFormatVersionException))
                    ex = ex.InnerException;
                Assert.NotNull(ex);
                Assert.Equal(target, ((IncompatibleFormatVersionException)ex).FormattedType);
            }
        }

        /// <summary>
        /// T is inferred from the argument, so the reader deserializes into the overlay's own type.
        /// </summary>
        private static T McosstRoundTrip<T>(T overlay)
        {
            MCOSSTSerializer writer = new MCOSSTSerializer();
            writer.Serialize(overlay, FrameworkTypeMappers.Mappers);
            MCOSSTSerializer reader = new MCOSSTSerializer();
            reader.SetRawJSON(writer.GetRawJSON(false));
            return reader.Deserialize<T>(FrameworkTypeMappers.Mappers);
        }

        /// <summary>
        /// One serialize and one deserialize through a MemoryStream rewound to position zero.
        /// </summary>
        private static object Reserialize(object graph)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, graph);
            ms.Position = 0;
            return bf.Deserialize(ms);
        }

        private static void AssertCircle(CircleOverlay expected, CircleOverlay actual)
        {
            Assert.Equal(expected.XCenter, actual.XCenter);
            Assert.Equal(expected.YCenter, actual.YCenter);
            Assert.Equal(expected.Radius, actual.Radius);
            Assert.Equal(expected.PenWidthPx, actual.PenWidthPx);
            Assert.Equal(expected.PenColor.ToArgb(), actual.PenColor.ToArgb());
            Assert.Equal(expected.Description, actual.Description);
        }

        private static void AssertLine(LineOverlay expected, LineOverlay actual)
        {
            Assert.Equal(expected.X1, actual.X1);
            Assert.Equal(expected.Y1, actual.Y1);
            Assert.Equal(expected.X2, actual.X2);
            Assert.Equal(expected.Y2, actual.Y2);
            Assert.Equal(expected.PenWidthPx, actual.PenWidthPx);
            Assert.Equal(expected.PenColor.ToArgb(), actual.PenColor.ToArgb());
            Assert.Equal(expected.Description, actual.Description);
        }

        /// <summary>
        /// Writes the fields an overlay of the given type stores, under a chosen version, and makes
        /// the formatter read them back as that type.
        /// </summary>
        [Serializable]
        private class StoredOverlay : ISerializable
        {
            /// <summary>
            /// These fields are read only by GetObjectData. _penColor is typed object so that
            /// either colour type can be stored under "PenColor".
            /// </summary>
            private readonly Type _target;
            private readonly Version _version;
            private readonly object _penColor;

            public StoredOverlay(Type target, Version version, object penColor)
            {
                _target = target;
                _version = version;
                _penColor = penColor;
            }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // SetType makes the formatter record the target overlay type, so deserializing
                // builds that type from these values instead of a StoredOverlay.
                info.SetType(_target);
                info.AddValue("Version", _version);
                // Line overlays get the four end-point names and circles get the three centre and
                // radius names, each set to 0.5.
                foreach (string name in _target == typeof(LineOverlay)
                    ? new[] { "X1", "Y1", "X2", "Y2" } : new[] { "XCenter", "YCenter", "Radius" })
                    info.AddValue(name, 0.5);
                info.AddValue("PenWidthPx", 2);
                info.AddValue("PenColor", _penColor);
                info.AddValue("Description", "stored");
            }
        }
    }
}
