namespace EVTARA.FIT.FiberChek.Graphix
{
    /// <summary>
    /// Holds the graphics engine the host program hands in; images are encoded, decoded and
    /// drawn through it.
    /// </summary>
    public static class GraphicsEngine
    {
        /// <summary>
        /// Gets or sets the engine in use.
        /// </summary>
        public static IGraphicsEngine Current { get; set; }
    }
}
