using System;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// A simple FIT-specific logging interface. Using this makes it easy to have code
    /// in any part of the platform send logs to any Log4NET target.
    /// We'll create name-value pairs of Fine, Trace, Debug, Info, Warn, Error and Fatal that can be set true or false. 
    /// Enabled/disabled state relates to whether a particular log output will be written to the log file.
    /// Some developers may leave Fined, Traced and Debugged disabled in production code.
    /// If a log is not enabled, then the log statement begins with if(ILogger.IsDebugEnabled){ //put code in here}
    /// This way, string concatenation, etc., will not occur unless the log is enabled.
    /// A child logger inherits the characteristics of its parent.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Each IsXxxEnabled flag is settable, so callers can check it before building costly
        /// messages.
        /// </summary>
        bool IsFineTraceEnabled { get; set; }
        void FineTrace(string message);
        void FineTrace(string format, params object[] args);
        bool IsTraceEnabled { get; set; }
        void Trace(string message);
        void Trace(string format, params object[] args);
        bool IsDebugEnabled { get; set; }
        void Debug(string message);
        void Debug(string format, params object[] args);
        bool IsInfoEnabled { get; set; }
        void Info(string message);
        void Info(string format, params object[] args);
        bool IsWarnEnabled { get; set; }
        void Warn(string message);
        void Warn(string format, params object[] args);
        /// <summary>
        /// Only Warn, Error and Fatal have overloads that take an Exception.
        /// </summary>
        void Warn(string message, Exception e);
        bool IsErrorEnabled { get; set; }
        void Error(string message);
        void Error(string format, params object[] args);
        void Error(string message, Exception e);
        bool IsFatalEnabled { get; set; }
        void Fatal(string message);
        void Fatal(string format, params object[] args);
        void Fatal(string message, Exception e);
        /// <summary>
        /// A child starts with its parent's enabled settings.
        /// </summary>
        ILogger CreateChild();
    }

}
