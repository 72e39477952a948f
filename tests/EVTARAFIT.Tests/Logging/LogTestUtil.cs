using System;
using System.IO;
using System.Threading;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;

namespace EVTARAFIT.Tests.Logging
{
    /// <summary>Private log4net repositories and temp folders for the Logging tests.</summary>
    internal static class LogTestUtil
    {
        /// <summary>A logger of a new repository configured in code with the given appenders, in order.</summary>
        public static ILog NewLogger(string name, params IAppender[] appenders)
        {
            ILoggerRepository repo = LogManager.CreateRepository(Guid.NewGuid().ToString("N"));
            BasicConfigurator.Configure(repo, appenders);
            return LogManager.GetLogger(repo.Name, name);
        }

        public static string NewTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "evtara003_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Polls the condition for up to 10 s.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
