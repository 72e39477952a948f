// Stand-in for the host program's graphics engine images: Graphix images held as System.Drawing
// Bitmaps (libgdiplus under Mono).
using System;
using System.Drawing;
using EVTARA.FIT.FiberChek.Graphix;

namespace SystemDrawingEngine
{
    /// <summary>
    /// A 32-bit colour image held as a 32bpp ARGB Bitmap.
    /// </summary>
    [Serializable]
    public class DrawingImage32BitColor : Image32BitColor
    {
        public DrawingImage32BitColor(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public override int Width
        {
            get { return Bitmap.Width; }
        }

        public override int Height
        {
            get { return Bitmap.Height; }
        }
    }

    /// <summary>
    /// An 8-bit grayscale image held as an 8bpp indexed Bitmap with a gray palette.
    /// </summary>
    [Serializable]
    public class DrawingImage8BitGrayscale : Image8BitGrayscale
    {
        public DrawingImage8BitGrayscale(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; private set; }

        public override int Width
        {
            get { return Bitmap.Width; }
        }

        public override int Height
        {
            get { return Bitmap.Height; }
        }
    }
}
