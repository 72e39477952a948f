/*
 * Extends the circle with pen width, pen color and a description so it can be drawn as an overlay.
 * It persists these values through three independent routes: .NET runtime serialization, a keyed
 * object map, and a plain binary stream. Each route pairs a writing method with a constructor that
 * reads the same fields back, so field names or field order must stay in step on both sides. The
 * runtime and object-map routes store a format version and refuse data newer than the current one;
 * the binary route stores no version at all.
 */
using System;
using System.Text;
using System.Drawing;
using System.Runtime.Serialization;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;

namespace EVTARA.FIT.FiberChek.Graphix
{
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class CircleOverlay : Circle, ISerializable, IObjectMappable, IFASTSerializable
    {
        
        /// <summary>
        /// Version of the data this instance came from. The versioned reading constructors
        /// overwrite it with CurVersion after loading, so a loaded overlay is written back in the
        /// current format.
        /// </summary>
        private Version version = CurVersion;
        public static readonly Version CurVersion = new Version("1.1");

        public CircleOverlay() { PenWidthPx = 1; }

        public CircleOverlay(double xCenter, double yCenter,
            double radius, int penWidth, Color color)
        {
            this.XCenter = xCenter;
            this.YCenter = yCenter;
            this.Radius = radius;
            this.PenWidthPx = penWidth;
            this.PenColor = color;
            this.Description = string.Empty;
        }

        public override double XCenter { get; set; }
        public override double YCenter { get; set; }
        public override double Radius { get; set; }
        public virtual int PenWidthPx { get; set; }
        public virtual Color PenColor { get; set; }
        public virtual string Description { get; set; }
        public virtual int[] StrokeDashArray { get; set; }

        protected CircleOverlay(SerializationInfo info, StreamingContext context)
            : this()
        {
            version = info.GetValue("Version", typeof(Version)) as Version;
            // Data written by a newer format, say 1.2 against 1.1, is rejected rather than read
            // with missing or changed fields.
            if ( version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(CircleOverlay), CurVersion, version);
            XCenter = info.GetDouble("XCenter");
            YCenter = info.GetDouble("YCenter");
            Radius = info.GetDouble("Radius");
            PenWidthPx = info.GetInt32("PenWidthPx");
            // Data stamped below 1.1, such as 1.0, stored the pen color as a System.Drawing color.
            // It is read as that type and rebuilt from its ARGB value into this namespace's Color.
            if (version < new Version(1, 1))
            {
                // backwards compatibility check
                System.Drawing.Color drawingColor = (System.Drawing.Color)info.GetValue("PenColor", typeof(System.Drawing.Color));
                PenColor = Color.FromArgb(drawingColor.ToArgb());
            }
            else
            {
                PenColor = (Color)info.GetValue("PenColor", typeof(Color));
            }
            Description = info.GetString("Description");
            version = CurVersion;
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", version);
            info.AddValue("XCenter", XCenter);
            info.AddValue("YCenter", YCenter);
            info.AddValue("Radius", Radius);
            info.AddValue("PenWidthPx", PenWidthPx);
            info.AddValue("PenColor", PenColor);
            info.AddValue("Description", Description);
        }

        public CircleOverlay(EVTARA.FIT.SST.MCOSST.IObjectMap data)
        {
            // Same version rule as the runtime route; this route has no pre-1.1 color branch.
            version = data.GetObject<Version>("Version");
            if (version > CurVersion)
                throw new IncompatibleFormatVersionException(typeof(CircleOverlay), CurVersion, version);
            XCenter = data.GetDouble("XCenter");
            YCenter = data.GetDouble("YCenter");
            Radius = data.GetDouble("Radius");
            PenWidthPx = data.GetInt("PenWidthPx");
            PenColor = data.GetObject<Color>("PenColor");
            Description = data.GetString("Description");
            version = CurVersion;
        }
        public void MapTo(IObjectMap data)
        {
            data.SetObject("Version", version);
            data.SetDouble("XCenter", XCenter);
            data.SetDouble("YCenter", YCenter);
            data.SetDouble("Radius", Radius);
            data.SetInt("PenWidthPx", PenWidthPx);
            data.SetObject("PenColor", PenColor);
            data.SetString("Description", Description);
        }

        /// <summary>
        /// Reads fields in exactly the order FASTSerialize writes them, with the color as a packed
        /// ARGB integer. No version or field names are stored, so any change to one side must be
        /// mirrored on the other.
        /// </summary>
        public CircleOverlay(BinaryReaderEx reader)
        {
            XCenter = reader.ReadDouble();
            YCenter = reader.ReadDouble();
            Radius = reader.ReadDouble();
            PenWidthPx = reader.ReadInt32();
            PenColor = Color.FromArgb(reader.ReadInt32());
            Description = reader.ReadString();
        }

        public void FASTSerialize(BinaryWriterEx writer)
        {
            writer.Write(XCenter);
            writer.Write(YCenter);
            writer.Write(Radius);
            writer.Write(PenWidthPx);
            writer.Write(PenColor.ToArgb());
            writer.Write(Description);
        }
    }
}
