using System;

namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// A colour as one 32-bit ARGB value (alpha in the high byte). A struct, so an unset PenColor
    /// is a value (transparent black) rather than null.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct Color
    {
        private int _argb;

        /// <summary>
        /// Creates a colour from a 32-bit ARGB value, for example -1 (0xFFFFFFFF) is opaque white.
        /// </summary>
        public static Color FromArgb(int argb)
        {
            Color c = new Color();
            c._argb = argb;
            return c;
        }

        /// <summary>
        /// Returns the 32-bit ARGB value of this colour.
        /// </summary>
        public int ToArgb()
        {
            return _argb;
        }
    }
}
