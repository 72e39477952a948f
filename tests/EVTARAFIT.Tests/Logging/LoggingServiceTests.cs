/*
 * Checks the project's ILogger wrapper against log4net configured from XML. Configure puts a
 * per-call appender name into a template, loads it with XmlConfigurator and returns the
 * MemoryAppender so its events can be inspected. The tests follow each level from the wrapper call
 * to the appender and check that the level checks track changes to the log4net level. They also
 * cover the FineTrace mapping to Finest and a flag set on a wrapper being passed to a child.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EVTARA.FIT.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;
using ILogger = EVTARA.FIT.Logging.ILogger;

namespace EVTARAFIT.Tests.Logging
{
    public class LoggingServiceTests
    {
        /// <summary>
        /// {0} is the appender name and {1} the logger name. additivity false keeps the events away
        /// from appenders higher up the hierarchy.
        /// </summary>
        private const string Config =
            "<log4net>" +
            "  <appender name='{0}' type='log4net.Appender.MemoryAppender' />" +
            "  <logger name='{1}' additivity='false'><level value='TRACE' /><appender-ref ref='{0}' /></logger>" +
            "</log4net>";

        /// <summary>Configures, through XmlConfigurator, a MemoryAppender on the given logger name at TRACE.</summary>
        private static MemoryAppender Configure(string loggerName)
        {
            // A new name on each call keeps the appenders from separate Configure calls apart.
            string appenderName = "mem" + Guid.NewGuid().ToString("N");
            // The template uses single quotes, which become double quotes before the XML is
            // parsed.
            string xml = string.Format(Config, appenderName, loggerName).Replace('\'', '"');
            XmlConfigurator.Configure(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // The appender is looked up by name on the configured log4net logger.
            return (MemoryAppender)((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(loggerName).Logger)
                .GetAppender(appenderName);
        }

        [Fact]
        public void LoggingService_GetLogger_EachLevelReachesAppenderWithNameAndLevel_TraceEnabledFollowsConfig()
        {
            // The ".Channel" logger below has no entry of its own, so it inherits this logger's
            // level and appender through the log4net hierarchy.
            MemoryAppender memory = Configure("EVTARAFIT.Tests.Logging.LoggingServiceTests");
            ILogger byType = LoggingService.GetLogger(typeof(LoggingServiceTests));
            ILogger byName = LoggingService.GetLogger("EVTARAFIT.Tests.Logging.LoggingServiceTests.Channel");
            Exception error = new InvalidOperationException("boom");

            Assert.True(byType.IsTraceEnabled);
            // FineTrace lies below TRACE, so the FineTrace call logs nothing and the recorded
            // events begin at Trace.
            Assert.False(byType.IsFineTraceEnabled);
            byType.FineTrace("fine {0}", 0);
            byType.Trace("trace {0}", 1);
            byType.Debug("debug");
            byType.Info("info {0}", 3);
            byType.Warn("warn", error);
            byType.Error("error {0}", 5);
            byName.Fatal("fatal", error);

            LoggingEvent[] events = memory.GetEvents();
            Assert.Equal(new[] { Level.Trace, Level.Debug, Level.Info, Level.Warn, Level.Error, Level.Fatal },
                events.Select(e => e.Level));
            Assert.Equal(new[] { "trace 1", "debug", "info 3", "warn", "error 5", "fatal" },
                events.Select(e => e.RenderedMessage));
            Assert.Equal(typeof(LoggingServiceTests).FullName, events[0].LoggerName);
            Assert.Equal("EVTARAFIT.Tests.Logging.LoggingServiceTests.Channel", events[5].LoggerName);
            Assert.Same(error, events[3].ExceptionObject);
            // The location names the test class rather than the wrapper, so the caller is resolved
            // past the wrapper.
            Assert.Equal(typeof(LoggingServiceTests).FullName, events[1].LocationInformation.ClassName);

            // The configured level is followed as it changes.
            ((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(typeof(LoggingServiceTests).FullName).Logger).Level = Level.Info;
            memory.Clear();
            Assert.False(byType.IsTraceEnabled);
            Assert.True(byType.IsInfoEnabled);
            byType.Trace("hidden");
            byType.Info("shown");
            Assert.Equal(new[] { "shown" }, memory.GetEvents().Select(e => e.RenderedMessage));
        }

        [Fact]
        public void Logger_FineTraceMapsToFinest_SetFlagGatesOutput_ChildStartsWithParentSettings()
        {
            const string name = "EVTARAFIT.Tests.Logging.Flags";
            MemoryAppender memory = Configure(name);
            ((log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(name).Logger).Level = Level.All;
            ILogger logger = LoggingService.GetLogger(name);

            logger.FineTrace("fine");
            Assert.Equal(Level.Finest, memory.GetEvents().Single().Level);
            Assert.Equal(Levels.FineTrace.Value, Level.Finest.Value);

            // The flag is set before CreateChild, so the child starts with debug off and neither
            // debug call reaches the appender.
            logger.IsDebugEnabled = false;
            ILogger child = logger.CreateChild();
            logger.Debug("parent debug");
            child.Debug("child debug");
            child.Info("child info");
            Assert.False(child.IsDebugEnabled);
            Assert.Equal(new[] { "fine", "child info" }, memory.GetEvents().Select(e => e.RenderedMessage));
        }
    }
}
