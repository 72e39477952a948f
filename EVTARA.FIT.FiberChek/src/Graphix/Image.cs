using System;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// An image held by the current <see cref="IGraphicsEngine"/>; the engine decides how its pixels
    /// are stored.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class Image
    {
        /// <summary>
        /// Gets the width of the image in pixels.
        /// </summary>
        public abstract int Width { get; }

        /// <summary>
        /// Gets the height of the image in pixels.
        /// </summary>
        public abstract int Height { get; }
    }

    /// <summary>
    /// An image with 8 bits of gray per pixel.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class Image8BitGrayscale : Image
    {
    }

    /// <summary>
    /// An image with 32 bits of colour (alpha, red, green, blue) per pixel.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class Image32BitColor : Image
    {
    }
}
