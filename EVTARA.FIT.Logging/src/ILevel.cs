namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Some standardized desciptors for log severity levels. 
    /// The minimum is Fine Trace and the maximum is Fatal.
    /// Don't try making your own log levels, this interface provides a common way to map across
    /// platforms and across SOA (distributed) boundaries.
    /// </summary>
    public interface ILevel
    {
        /// <summary>
        /// This value before other values in their collation order. Else, undefined.
        /// </summary>
        int Value { get; }
        /// <summary>
        /// Text of this level: FINE, TRACE, DEBUG, INFO, WARN, ERROR, FATAL
        /// </summary>
        string Name { get; }
    }
}
