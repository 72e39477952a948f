/*
 * Pairs an image with its graphic overlay and saves the image to a file or stream at a given size
 * through the current graphics engine, either alone or with the overlay drawn onto it.
 */
using System;
using EVTARA.FIT.SST.MCOSST;
using EVTARA.FIT.SST.FFOS;
using System.IO;

namespace EVTARA.FIT.FiberChek.Graphix
{
    [Serializable()]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class FCProImageBase
    {
        public FCProImageBase() { }

        public virtual GraphicOverlay Overlay { get; set; }
        public virtual Image Image { get; set; }

        /// <summary>
        /// Width and Height report 0 when no image is set instead of throwing.
        /// </summary>
        public virtual int Width
        {
            get
            {
                if (Image == null)
                    return 0;
                return Image.Width;
            }
        }

        public virtual int Height
        {
            get
            {
                if (Image == null)
                    return 0;
                return Image.Height;
            }
        }


        public void Save(string filePath, ImageFormat format, int width, int height, bool includeOverlays)
        {
            // File.Create creates or truncates the file, and the using block closes it after the
            // stream overload returns; that overload itself leaves the stream open for its caller.
            using (FileStream fs = System.IO.File.Create(filePath))
            {
                Save(fs, format, width, height, includeOverlays);
            }
        }

        public void Save(Stream stream, ImageFormat format, int width, int height, bool includeOverlays)
        {
            if (includeOverlays)
                GraphicsEngine.Current.Flatten(Image, Overlay, stream, format, width, height);
            else
                GraphicsEngine.Current.Save(Image, stream, format, width, height);
        }

    }
}
