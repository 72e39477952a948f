using System;
using log4net;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// Creates loggers over the log4net loggers of the same type or name.
    /// </summary>
    internal class Log4NetLoggerFactory : ILoggerFactory
    {
        public ILogger CreateLogger(Type type)
        {
            return new Log4NetLogger(LogManager.GetLogger(type).Logger);
        }

        public ILogger CreateLogger(string name)
        {
            return new Log4NetLogger(LogManager.GetLogger(name).Logger);
        }
    }
}
