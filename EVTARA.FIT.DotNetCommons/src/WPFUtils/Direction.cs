using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// <para>An enum representing a set of directions for a function to work over.</para>
    /// <para>Also reflects corresponding Orientation values for vertical stacking and horizontal stacking contexts</para>
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Indicates a intent to work a function horizontally
        /// </summary>
        Horizontal,
        /// <summary>
        /// Indicates a intent to work a function vertically
        /// </summary>
        Vertical,
        /// <summary>
        /// Indicates both horizontal and vertical cases.
        /// </summary>
        Both,
        /// <summary>
        /// The function does not need work in either dimension (no direction specified).
        /// </summary>
        None
    }
}
