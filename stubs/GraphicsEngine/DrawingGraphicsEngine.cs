// Stand-in for the graphics engine a host program hands to GraphicsEngine.Current: a plain
// renderer over System.Drawing (libgdiplus under Mono), images held as Bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using EVTARA.FIT.FiberChek.Graphix;
using GxImage = EVTARA.FIT.FiberChek.Graphix.Image;
using GxColor = EVTARA.FIT.FiberChek.Graphix.Color;
using GxImageFormat = EVTARA.FIT.FiberChek.Graphix.ImageFormat;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SystemDrawingEngine
{
    /// <summary>
    /// An <see cref="IGraphicsEngine"/> over System.Drawing.
    /// </summary>
    public class DrawingGraphicsEngine : IGraphicsEngine
    {
        public void Save(GxImage image, Stream stream, GxImageFormat format)
        {
            BitmapOf(image).Save(stream, ToDrawingFormat(format));
        }

        public void Save(GxImage image, Stream stream, GxImageFormat format, int width, int height)
        {
            using (Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(scaled))
                {
                    g.DrawImage(BitmapOf(image), new Rectangle(0, 0, width, height));
                }
                scaled.Save(stream, ToDrawingFormat(format));
            }
        }

        public void Save(GxImage image, string path, GxImageFormat format)
        {
            using (FileStream fs = File.Create(path))
            {
                Save(image, fs, format);
            }
        }

        public void Save(GxImage image, string path, GxImageFormat format, int width, int height)
        {
            using (FileStream fs = File.Create(path))
            {
                Save(image, fs, format, width, height);
            }
        }

        public GxImage FromStream(Stream stream)
        {
            // GDI+ keeps reading the stream a Bitmap was made from, so the data is copied first and
            // the loaded image copied into a 32bpp ARGB Bitmap of its own.
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            copy.Position = 0;
            using (Bitmap loaded = new Bitmap(copy))
            {
                return new DrawingImage32BitColor(new Bitmap(loaded));
            }
        }

        public GxImage FromFile(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                return FromStream(fs);
            }
        }

        public GxImage Combine(GxImage img1, GxImage img2, float img2X, float img2Y, float img2Width, float img2Height)
        {
            Bitmap combined = new Bitmap(BitmapOf(img1));
            using (Graphics g = Graphics.FromImage(combined))
            {
                g.DrawImage(BitmapOf(img2), new RectangleF(img2X, img2Y, img2Width, img2Height));
            }
            return new DrawingImage32BitColor(combined);
        }

        public Image8BitGrayscale ToGrayscale(Image32BitColor colorImage)
        {
            Bitmap source = BitmapOf(colorImage);
            int width = source.Width;
            int height = source.Height;
            Bitmap gray = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
            ColorPalette palette = gray.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
                palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            gray.Palette = palette;

            Rectangle all = new Rectangle(0, 0, width, height);
            BitmapData src = source.LockBits(all, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData dst = gray.LockBits(all, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            try
            {
                byte[] srcRow = new byte[width * 4];
                byte[] dstRow = new byte[dst.Stride];
                for (int y = 0; y < height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(new IntPtr(src.Scan0.ToInt64() + (long)y * src.Stride), srcRow, 0, srcRow.Length);
                    for (int x = 0; x < width; x++)
                    {
                        // BGRA byte order; ITU-R BT.601 luma weights.
                        int b = srcRow[x * 4], g = srcRow[x * 4 + 1], r = srcRow[x * 4 + 2];
                        dstRow[x] = (byte)((299 * r + 587 * g + 114 * b + 500) / 1000);
                    }
                    System.Runtime.InteropServices.Marshal.Copy(dstRow, 0, new IntPtr(dst.Scan0.ToInt64() + (long)y * dst.Stride), dst.Stride);
                }
            }
            finally
            {
                source.UnlockBits(src);
                gray.UnlockBits(dst);
            }
            return new DrawingImage8BitGrayscale(gray);
        }

        public void Flatten(GxImage image, GraphicOverlay overlay, Stream stream, GxImageFormat format, int width, int height)
        {
            using (Bitmap flat = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(flat))
                {
                    g.DrawImage(BitmapOf(image), new Rectangle(0, 0, width, height));
                    if (overlay != null)
                    {
                        // Circles are in the unscaled image's pixels; lines are relative (0 to 1).
                        double sx = (double)width / image.Width;
                        double sy = (double)height / image.Height;
                        foreach (CircleOverlay c in overlay.Circles)
                        {
                            using (Pen pen = MakePen(c.PenColor, c.PenWidthPx, c.StrokeDashArray))
                            {
                                g.DrawEllipse(pen, (float)((c.XCenter - c.Radius) * sx), (float)((c.YCenter - c.Radius) * sy),
                                    (float)(2 * c.Radius * sx), (float)(2 * c.Radius * sy));
                            }
                        }
                        foreach (LineOverlay l in overlay.Lines)
                        {
                            using (Pen pen = MakePen(l.PenColor, l.PenWidthPx, null))
                            {
                                g.DrawLine(pen, (float)(l.X1 * width), (float)(l.Y1 * height),
                                    (float)(l.X2 * width), (float)(l.Y2 * height));
                            }
                        }
                    }
                }
                flat.Save(stream, ToDrawingFormat(format));
            }
        }

        public void Flatten(GxImage image, GraphicOverlay overlay, string path, GxImageFormat format, int width, int height)
        {
            using (FileStream fs = File.Create(path))
            {
                Flatten(image, overlay, fs, format, width, height);
            }
        }

        public GxImage Crop(GxImage image, int x, int y, int width, int height)
        {
            Bitmap source = BitmapOf(image);
            Bitmap cropped = source.Clone(new Rectangle(x, y, width, height), source.PixelFormat);
            if (image is Image8BitGrayscale)
                return new DrawingImage8BitGrayscale(cropped);
            return new DrawingImage32BitColor(cropped);
        }

        public GraphicOverlay Crop(GraphicOverlay overlay, int x, int y, int width, int height)
        {
            GraphicOverlay cropped = new GraphicOverlay();
            foreach (CircleOverlay c in overlay.Circles)
            {
                CircleOverlay moved = new CircleOverlay(c.XCenter - x, c.YCenter - y, c.Radius, c.PenWidthPx, c.PenColor);
                moved.Description = c.Description;
                moved.StrokeDashArray = c.StrokeDashArray;
                cropped.Circles.Add(moved);
            }
            // Lines are relative to the image (0 to 1), whose pixel size the overlay does not hold,
            // so they are copied as they are and stay relative to the cropped image.
            foreach (LineOverlay l in overlay.Lines)
            {
                LineOverlay copy = new LineOverlay(l.X1, l.X2, l.Y1, l.Y2, l.PenWidthPx, l.PenColor);
                copy.Description = l.Description;
                cropped.Lines.Add(copy);
            }
            return cropped;
        }

        private static Pen MakePen(GxColor color, int width, int[] dashes)
        {
            Pen pen = new Pen(System.Drawing.Color.FromArgb(color.ToArgb()), width);
            if (dashes != null && dashes.Length > 0)
                pen.DashPattern = Array.ConvertAll(dashes, d => (float)d);
            return pen;
        }

        private static Bitmap BitmapOf(GxImage image)
        {
            DrawingImage32BitColor color = image as DrawingImage32BitColor;
            if (color != null)
                return color.Bitmap;
            DrawingImage8BitGrayscale gray = image as DrawingImage8BitGrayscale;
            if (gray != null)
                return gray.Bitmap;
            throw new ArgumentException("The image was not made by this engine.", "image");
        }

        private static System.Drawing.Imaging.ImageFormat ToDrawingFormat(GxImageFormat format)
        {
            switch (format)
            {
                case GxImageFormat.Bmp: return System.Drawing.Imaging.ImageFormat.Bmp;
                case GxImageFormat.Emf: return System.Drawing.Imaging.ImageFormat.Emf;
                case GxImageFormat.Exif: return System.Drawing.Imaging.ImageFormat.Exif;
                case GxImageFormat.Gif: return System.Drawing.Imaging.ImageFormat.Gif;
                case GxImageFormat.Icon: return System.Drawing.Imaging.ImageFormat.Icon;
                case GxImageFormat.Jpeg: return System.Drawing.Imaging.ImageFormat.Jpeg;
                case GxImageFormat.MemoryBmp: return System.Drawing.Imaging.ImageFormat.MemoryBmp;
                case GxImageFormat.Tiff: return System.Drawing.Imaging.ImageFormat.Tiff;
                case GxImageFormat.Wmf: return System.Drawing.Imaging.ImageFormat.Wmf;
                default: return System.Drawing.Imaging.ImageFormat.Png;
            }
        }
    }
}
