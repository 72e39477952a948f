/*
 * Adapts one log4net logger to the platform's ILogger, with seven levels from FineTrace to Fatal.
 * Each IsXxxEnabled property and logging method passes a fixed index and its Levels value to
 * shared private helpers. The helpers first check a per-level override array and fall back to
 * log4net's own level check. They then hand the message to the log4net logger at the level's
 * log4net equivalent. Children made by CreateChild share the log4net logger but get their own copy
 * of the overrides.
 */
using System;
using System.Globalization;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
    /// <summary>
    /// ILogger over a log4net logger, with the levels as Levels maps them. Each IsXxxEnabled flag
    /// follows the configured log4net level until it is set; a set flag stays as set.
    /// </summary>
    internal class Log4NetLogger : ILogger
    {
        private readonly log4net.Core.ILogger _logger;
        /// <summary>
        /// One slot per level, indexed FineTrace 0 through Fatal 6 as the properties and methods
        /// pass it; null means no override. A method must pass the index and Levels value of the
        /// same level, because the index alone picks the override while the Levels value picks the
        /// log4net level.
        /// </summary>
        private bool?[] _enabled;

        public Log4NetLogger(log4net.Core.ILogger logger)
        {
            _logger = logger;
            _enabled = new bool?[7];
        }

        private bool IsEnabled(int index, ILevel level)
        {
            // A set override replaces log4net's check here: with IsDebugEnabled = false, Debug
            // calls return before reaching log4net even when log4net is configured for DEBUG. The
            // cast requires each Levels value to be a LevelWrapper; any other ILevel throws
            // InvalidCastException.
            return _enabled[index] ?? _logger.IsEnabledFor(((LevelWrapper)level).Log4NetLevel);
        }

        private void Log(int index, ILevel level, string message, Exception e)
        {
            if (IsEnabled(index, level))
            {
                // typeof(Log4NetLogger) is passed as the stack boundary, so log4net's caller
                // location information points at the code that called this wrapper rather than at
                // this class.
                _logger.Log(typeof(Log4NetLogger), ((LevelWrapper)level).Log4NetLevel, message, e);
            }
        }

        private void Log(int index, ILevel level, string format, object[] args)
        {
            if (IsEnabled(index, level))
            {
                // Format and arguments go to log4net as a SystemStringFormat with the invariant
                // culture, so "{0:N1}" with 1234.5 reads "1,234.5" whatever the thread's culture.
                // No exception is attached on this path.
                _logger.Log(typeof(Log4NetLogger), ((LevelWrapper)level).Log4NetLevel,
                    new SystemStringFormat(CultureInfo.InvariantCulture, format, args), null);
            }
        }

        public bool IsFineTraceEnabled
        {
            get
            {
                return IsEnabled(0, Levels.FineTrace);
            }
            set
            {
                // Setting a flag pins it for this logger only; the setter takes a plain bool, so
                // the slot never returns to null and later log4net configuration no longer affects
                // this level.
                _enabled[0] = value;
            }
        }
        public void FineTrace(string message)
        {
            Log(0, Levels.FineTrace, message, (Exception)null);
        }
        public void FineTrace(string format, params object[] args)
        {
            Log(0, Levels.FineTrace, format, args);
        }

        public bool IsTraceEnabled
        {
            get
            {
                return IsEnabled(1, Levels.Trace);
            }
            set
            {
                _enabled[1] = value;
            }
        }
        public void Trace(string message)
        {
            Log(1, Levels.Trace, message, (Exception)null);
        }
        public void Trace(string format, params object[] args)
        {
            Log(1, Levels.Trace, format, args);
        }

        public bool IsDebugEnabled
        {
            get
            {
                return IsEnabled(2, Levels.Debug);
            }
            set
            {
                _enabled[2] = value;
            }
        }
        public void Debug(string message)
        {
            Log(2, Levels.Debug, message, (Exception)null);
        }
        public void Debug(string format, params object[] args)
        {
            Log(2, Levels.Debug, format, args);
        }

        public bool IsInfoEnabled
        {
            get
            {
                return IsEnabled(3, Levels.Info);
            }
            set
            {
                _enabled[3] = value;
            }
        }
        public void Info(string message)
        {
            Log(3, Levels.Info, message, (Exception)null);
        }
        public void Info(string format, params object[] args)
        {
            Log(3, Levels.Info, format, args);
        }

        public bool IsWarnEnabled
        {
            get
            {
                return IsEnabled(4, Levels.Warn);
            }
            set
            {
                _enabled[4] = value;
            }
        }
        public void Warn(string message)
        {
            Log(4, Levels.Warn, message, (Exception)null);
        }
        public void Warn(string format, params object[] args)
        {
            Log(4, Levels.Warn, format, args);
        }
        public void Warn(string message, Exception e)
        {
            Log(4, Levels.Warn, message, e);
        }

        public bool IsErrorEnabled
        {
            get
            {
                return IsEnabled(5, Levels.Error);
            }
            set
            {
                _enabled[5] = value;
            }
        }
        public void Error(string message)
        {
            Log(5, Levels.Error, message, (Exception)null);
        }
        public void Error(string format, params object[] args)
        {
            Log(5, Levels.Error, format, args);
        }
        public void Error(string message, Exception e)
        {
            Log(5, Levels.Error, message, e);
        }

        public bool IsFatalEnabled
        {
            get
            {
                return IsEnabled(6, Levels.Fatal);
            }
            set
            {
                _enabled[6] = value;
            }
        }
        public void Fatal(string message)
        {
            Log(6, Levels.Fatal, message, (Exception)null);
        }
        public void Fatal(string format, params object[] args)
        {
            Log(6, Levels.Fatal, format, args);
        }
        public void Fatal(string message, Exception e)
        {
            Log(6, Levels.Fatal, message, e);
        }

        /// <summary>
        /// The child logs through the same log4net logger and starts with this logger's settings.
        /// </summary>
        public ILogger CreateChild()
        {
            Log4NetLogger child = new Log4NetLogger(_logger);
            // Clone copies the nullable bools themselves, so overrides set on the child afterwards
            // do not reach the parent, and the parent's do not reach the child.
            child._enabled = (bool?[])_enabled.Clone();
            return child;
        }
    }
}
