using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// The shapes drawn over an image: circles placed in the unscaled image's pixels, and lines
    /// placed relative to the image (0 to 1 across and down).
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class GraphicOverlay
    {
        public GraphicOverlay()
        {
            Circles = new List<CircleOverlay>();
            Lines = new List<LineOverlay>();
        }

        /// <summary>
        /// Gets the circles of the overlay.
        /// </summary>
        public List<CircleOverlay> Circles { get; private set; }

        /// <summary>
        /// Gets the lines of the overlay.
        /// </summary>
        public List<LineOverlay> Lines { get; private set; }
    }
}
