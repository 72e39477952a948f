using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Hands out the loggers of the platform. Callers take them in static field initialisers, so
    /// a logger is always returned, whether or not log4net has been configured yet.
    /// </summary>
    public static class LoggingService
    {
        private static readonly ILoggerFactory _factory = new Log4NetLoggerFactory();

        /// <summary>
        /// A logger named after the type, generally one for each class.
        /// </summary>
        public static ILogger GetLogger(Type type)
        {
            return _factory.CreateLogger(type);
        }

        /// <summary>
        /// A logger for a named channel, such as "Performance" or "Commands".
        /// </summary>
        public static ILogger GetLogger(string name)
        {
            return _factory.CreateLogger(name);
        }
    }
}
