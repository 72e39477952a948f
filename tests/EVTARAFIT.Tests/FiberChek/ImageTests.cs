/*
 * Tests FiberChek image handling on the System.Drawing graphics engine. ObjectMap round trips go
 * through FrameworkTypeMappers for Image, Version, Color and Bitmap, and stored Image and Bitmap
 * values can each be read back as the other type. FCProImageBase is saved with and without
 * overlays at scaled sizes, and PngImageBase writes text tags and reads them back. xUnit builds a
 * new instance for each test, so the constructor installs the engine every time, and Dispose
 * removes that instance's temporary folder.
 */
using System;
using System.Drawing;
using System.IO;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using SystemDrawingEngine;
using Xunit;
using Color = EVTARA.FIT.FiberChek.Graphix.Color;
using Image = EVTARA.FIT.FiberChek.Graphix.Image;
using ImageFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat;

namespace EVTARAFIT.Tests.FiberChek
{
    public class ImageTests : IDisposable
    {
        /// <summary>
        /// A unique folder for each test instance; only tests that write files create it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fiberchek-" + Guid.NewGuid().ToString("N"));

        public ImageTests()
        {
            // as a host program does
            GraphicsEngine.Current = new DrawingGraphicsEngine();
        }

        /// <summary>
        /// Called by xUnit after each test; the Exists check covers tests that never create the
        /// folder.
        /// </summary>
        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        [Fact]
        public void FrameworkTypeMappers_ImageVersionColorBitmap_EachRoundTripThroughObjectMap()
        {
            Bitmap bitmap = Filled(5, 4, System.Drawing.Color.Red);
            bitmap.SetPixel(1, 2, System.Drawing.Color.Blue);
            Image image = new DrawingImage32BitColor(Filled(7, 3, System.Drawing.Color.Lime));
            // unchecked is needed because the value exceeds int.MaxValue.
            Color color = Color.FromArgb(unchecked((int)0xFF0000FF));

            // The mapper list decides how each object type is written into and read back from the
            // PropertyMap.
            ObjectMap map = new ObjectMap(new PropertyMap(), FrameworkTypeMappers.Mappers);
            map.SetObject("Image", image);
            map.SetObject("Version", new Version(1, 2, 3, 4));
            map.SetObject("Color", color);
            map.SetObject("Bitmap", bitmap);

            Image img = map.GetObject<Image>("Image");
            Assert.Equal(7, img.Width);
            Assert.Equal(3, img.Height);
            Assert.Equal(System.Drawing.Color.Lime.ToArgb(), ((DrawingImage32BitColor)img).Bitmap.GetPixel(6, 2).ToArgb());
            Assert.Equal(new Version(1, 2, 3, 4), map.GetObject<Version>("Version"));
            // A Color is stored as its own property map holding an ARGB hex string.
            Assert.Equal("#FF0000FF", map.GetPropertyMap("Color").GetString("ARGBString"));
            Assert.Equal(color.ToArgb(), map.GetObject<Color>("Color").ToArgb());
            Bitmap bmp = map.GetObject<Bitmap>("Bitmap");
            Assert.Equal(new Size(5, 4), bmp.Size);
            // The single blue pixel survives the round trip, so the bitmap data is kept exactly.
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), bmp.GetPixel(1, 2).ToArgb());
        }

        [Fact]
        public void ImageAndBitmapMappers_SharePngBinary_EachReadsTheOthersData()
        {
            ObjectMap map = new ObjectMap(new PropertyMap(), FrameworkTypeMappers.Mappers);
            map.SetObject("A", new DrawingImage32BitColor(Filled(6, 2, System.Drawing.Color.Yellow)));
            map.SetObject("B", Filled(3, 8, System.Drawing.Color.Cyan));

            // Each value is read back as the other type from the one written, and both reads are
            // expected to work.
            Bitmap fromImage = map.GetObject<Bitmap>("A");
            Image fromBitmap = map.GetObject<Image>("B");
            Assert.Equal(new Size(6, 2), fromImage.Size);
            Assert.Equal(System.Drawing.Color.Yellow.ToArgb(), fromImage.GetPixel(5, 1).ToArgb());
            Assert.Equal(3, fromBitmap.Width);
            Assert.Equal(8, fromBitmap.Height);
        }

        [Fact]
        public void FCProImageBase_SaveWithAndWithoutOverlays_ToStreamAndFile_AtGivenSize()
        {
            Color circlePen = Color.FromArgb(unchecked((int)0xFFFF0000));
            Color linePen = Color.FromArgb(unchecked((int)0xFF0000FF));
            GraphicOverlay overlay = new GraphicOverlay();
            // circle in unscaled pixels, line relative to the image
            overlay.Circles.Add(new CircleOverlay(20, 17, 8, 3, circlePen));
            // The asserted pixel (20, 12) lies on it with 0.1 and 0.9 read as horizontal fractions
            // (8 to 72 of 80) and 0.2 as the vertical one (12 of 60).
            overlay.Lines.Add(new LineOverlay(0.1, 0.9, 0.2, 0.2, 3, linePen));
            FCProImageBase fc = new FCProImageBase();
            fc.Image = new DrawingImage32BitColor(Filled(40, 30, System.Drawing.Color.White));
            fc.Overlay = overlay;

            // with overlays, to a stream, at twice the size
            MemoryStream ms = new MemoryStream();
            // The final true draws the overlays; the false in the later Save leaves them out.
            fc.Save(ms, ImageFormat.Png, 80, 60, true);
            ms.Position = 0;
            using (Bitmap saved = new Bitmap(ms))
            {
                Assert.Equal(new Size(80, 60), saved.Size);
                Assert.Equal(circlePen.ToArgb(), saved.GetPixel(56, 34).ToArgb());
                Assert.Equal(circlePen.ToArgb(), saved.GetPixel(40, 50).ToArgb());
                Assert.Equal(linePen.ToArgb(), saved.GetPixel(20, 12).ToArgb());
                // The circle's center stays white, so the circle is drawn as an outline, not
                // filled.
                Assert.Equal(System.Drawing.Color.White.ToArgb(), saved.GetPixel(40, 34).ToArgb());
            }

            // without overlays, to a file (made anew), at another size
            Directory.CreateDirectory(_dir);
            string path = Path.Combine(_dir, "plain.png");
            // The old content is longer than nothing, so the PNG reading back correctly shows the
            // file was rewritten from scratch.
            File.WriteAllText(path, "previous content, longer than nothing");
            fc.Save(path, ImageFormat.Png, 20, 15, false);
            // Reading through a MemoryStream keeps Bitmap from holding the file open, which would
            // stop Dispose from deleting the folder.
            using (Bitmap saved = new Bitmap(new MemoryStream(File.ReadAllBytes(path))))
            {
                Assert.Equal(new Size(20, 15), saved.Size);
                Assert.Equal(System.Drawing.Color.White.ToArgb(), saved.GetPixel(10, 3).ToArgb());
            }
        }

        [Fact]
        public void PngImageBase_SetTextTags_SaveLoad_ReadsTagsAndImageSize()
        {
            // Neither _dir nor "sub" exists yet, so Save is expected to create the missing
            // folders.
            string path = Path.Combine(_dir, "sub", "tagged.png");
            PngImageBase png = new PngImageBase();
            png.Image = new DrawingImage32BitColor(Filled(17, 9, System.Drawing.Color.Gray));
            png.SetTextTag("Title", "Fiber end face");
            png.SetTextTag("Comment", "pass");
            png.Save(path);

            PngImageBase loaded = new PngImageBase();
            // a viewer still reading the file doesn't stop the load
            using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                loaded.Load(path);
            Assert.Equal("Fiber end face", loaded.GetTextTag("Title"));
            Assert.Equal("pass", loaded.GetTextTag("Comment"));
            Assert.Equal(17, loaded.Image.Width);
            Assert.Equal(9, loaded.Image.Height);
        }

        [Fact]
        public void PngImageBase_FileTagsWinOverMemoryTags_MissingIsNull_MemoryTagsKeptOverLoad()
        {
            string path = Path.Combine(_dir, "tags.png");
            PngImageBase png = new PngImageBase();
            png.Image = new DrawingImage32BitColor(Filled(4, 4, System.Drawing.Color.Black));
            png.SetTextTag("Operator", "file value");
            png.Save(path);

            PngImageBase other = new PngImageBase();
            other.SetTextTag("Operator", "memory value");
            other.SetTextTag("Station", "bench 2");
            // Load merges the two sets: the file's tag overrides the in-memory value, a tag only
            // in memory is kept, and an unknown tag reads as null.
            other.Load(path);
            Assert.Equal("file value", other.GetTextTag("Operator"));
            Assert.Equal("bench 2", other.GetTextTag("Station"));
            Assert.Null(other.GetTextTag("Absent"));

            // on the next save the memory tags replace the file's ones
            other.Save(path);
            PngImageBase third = new PngImageBase();
            third.Load(path);
            Assert.Equal("memory value", third.GetTextTag("Operator"));
            Assert.Equal("bench 2", third.GetTextTag("Station"));
        }

        private static Bitmap Filled(int width, int height, System.Drawing.Color color)
        {
            // A 32-bit ARGB bitmap filled with one color, so pixel checks compare exact ARGB
            // values.
            Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }
    }
}
