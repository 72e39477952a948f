/*
 * Converts framework and graphics value types to and from keyed object maps, and publishes one
 * converter per type in a static lookup table built once on first use. Each converter writes a
 * single entry: images and bitmaps as PNG bytes under PNGBinary, colors as a #-prefixed hex ARGB
 * string, and versions as their dotted string. Reading returns the default value when the
 * requested type is not the converter's own, and writing ignores objects of the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.IO;
using EVTARA.FIT.SST.MCOSST;
using System.Drawing.Imaging;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST.FFOS;
using System.Globalization;
using Image = EVTARA.FIT.FiberChek.Graphix.Image;
using Color = EVTARA.FIT.FiberChek.Graphix.Color;
using ImageFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat;

namespace EVTARA.FIT.FiberChek
{
    public static class FrameworkTypeMappers
    {
        /// <summary>
        /// Keyed by exact type. Add throws on a duplicate key, so each type can be registered only
        /// once.
        /// </summary>
        public static readonly IDictionary<Type, IObjectMapper> Mappers;
        static FrameworkTypeMappers()
        {
            Mappers = new Dictionary<Type, IObjectMapper>();

            // Image and Color here are the Graphix types named by the aliases at the top of the
            // file, while Bitmap is the System.Drawing one.
            Mappers.Add(typeof(Image), new ImageMapper());
            Mappers.Add(typeof(Version), new VersionMapper());
            Mappers.Add(typeof(Color), new ColorMapper());
            Mappers.Add(typeof(Bitmap), new BitmapMapper());
        }
    }

    public class BitmapMapper : IObjectMapper
    {
        public T GetObject<T>(IObjectMap source)
        {
            if (typeof(T) == typeof(Bitmap))
                return (T)(object)System.Drawing.Image.FromStream(new MemoryStream(source.GetBinary("PNGBinary")));

            return default(T);
        }

        public void PutObject(object source, IObjectMap dest)
        {
            Bitmap bm = source as Bitmap;
            if (bm != null)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                bm.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                dest.SetBinary("PNGBinary", stream.ToArray());
            }
        }


        public bool CanMapType(Type type)
        {
            return type == typeof(Bitmap);
        }
    }

    public class ColorMapper : IObjectMapper
    {
        public T GetObject<T>(IObjectMap source)
        {
            if (typeof(T) == typeof(Color))
                return (T)(object)Color.FromArgb(
                    int.Parse(source.GetString("ARGBString").Substring(1), NumberStyles.HexNumber));

            return default(T);
        }

        public void PutObject(object source, IObjectMap dest)
        {
            if (source is Color)
            {
                Color c = (Color)source;
                dest.SetString("ARGBString",
                    string.Format("#{0:X8}", c.ToArgb()));
            }
        }

        public bool CanMapType(Type type)
        {
            return type == typeof(Color);
        }
    }

    public class ImageMapper : IObjectMapper
    {
        public T GetObject<T>(IObjectMap source)
        {
            if (typeof(T) == typeof(Image))
            {
                byte[] bytes = source.GetBinary("PNGBinary");
                return (T)(object)GraphicsEngine.Current.FromStream(new MemoryStream(bytes));
            }

            return default(T);
        }

        public void PutObject(object source, IObjectMap dest)
        {
            Image img = source as Image;
            if (img != null)
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                GraphicsEngine.Current.Save(img, stream, ImageFormat.Png);
                dest.SetBinary("PNGBinary", stream.ToArray());
            }
        }

        public bool CanMapType(Type type)
        {
            return type == typeof(Image);
        }
    }

    public class VersionMapper : IObjectMapper
    {
        public T GetObject<T>(IObjectMap source)
        {
            if (typeof(T) == typeof(Version))
                return (T)(object)new Version(source.GetString("StringValue"));

            return default(T);
        }

        public void PutObject(object source, IObjectMap dest)
        {
            Version version = source as Version;
            if (version != null)
            {
                dest.SetString("StringValue", version.ToString());
            }
        }

        public bool CanMapType(Type type)
        {
            return type == typeof(Version);
        }
    }
}
