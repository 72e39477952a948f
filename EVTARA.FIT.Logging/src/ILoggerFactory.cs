using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Loggers can be created per type or per named channel.
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// For loggers based upon Type, generally we provide one for each class.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        ILogger CreateLogger(Type type);

        /// <summary>
        /// For loggers based upon common channels, such as "Performance", "Commands", "Users" and so forth.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        ILogger CreateLogger(string name);
    }
}
