/*
 * Sends log4net events through the project's appenders and checks what arrives. The UDP tests bind
 * a loopback UdpClient on a free port, point a UdpBinaryAppender at it, and decode each datagram
 * with BinaryFormatter or FITBinaryFormatter according to the chosen format. Other tests check the
 * properties CustomPropertiesAppender attaches before CallbackAppender and a pattern layout see
 * the event. The last test checks that FailSafeLogger writes a dated file and prunes older ones.
 * Loggers come from LogTestUtil.NewLogger, so each test gets its own repository and appender set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using EVTARA.FIT.Logging;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using Xunit;

namespace EVTARAFIT.Tests.Logging
{
    public class AppenderTests
    {
        /// <summary>
        /// Blocks until one datagram arrives. With the 5000 ms ReceiveTimeout the tests set, a
        /// missing datagram ends in a SocketException instead of a hang.
        /// </summary>
        private static byte[] Receive(UdpClient client)
        {
            IPEndPoint from = null;
            return client.Receive(ref from);
        }

        /// <summary>
        /// Builds an appender aimed at the loopback receiver and activates it before it is attached
        /// to a logger.
        /// </summary>
        private static UdpBinaryAppender NewUdpAppender(int port, BinaryFormat format, int sendBufferSize, int maxPayloadSize = 0)
        {
            UdpBinaryAppender appender = new UdpBinaryAppender
            {
                RemoteAddressString = "127.0.0.1",
                RemotePort = port,
                BinaryFormat = format,
                SendBufferSize = sendBufferSize,
                MaxPayloadSize = maxPayloadSize,
            };
            appender.ActivateOptions();
            return appender;
        }

        [Fact]
        public void UdpBinaryAppender_BothFormats_AndSendBufferSizeSplittingRecord_ReachUdpClient()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndPoint so the appender can target it.
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;

                // With BinaryFormat.DotNet the datagram holds a LoggingEvent serialized by
                // BinaryFormatter.
                LogTestUtil.NewLogger("Udp.DotNet", NewUdpAppender(port, BinaryFormat.DotNet, 0)).Info("dotnet");
                LoggingEvent dotNet = (LoggingEvent)new BinaryFormatter().Deserialize(new MemoryStream(Receive(receiver)));
                Assert.Equal("dotnet", dotNet.RenderedMessage);
                Assert.Equal("Udp.DotNet", dotNet.LoggerName);

                // Each logger and appender is new, but all share one receiver, so datagrams are
                // read in the order the calls were made.
                LogTestUtil.NewLogger("Udp.Fit", NewUdpAppender(port, BinaryFormat.FITBinary, 0)).Warn("fit");
                LoggingEvent fit = new FITBinaryFormatter().Deserialize(new MemoryStream(Receive(receiver)));
                Assert.Equal("fit", fit.RenderedMessage);
                Assert.Equal(Level.Warn, fit.Level);

                // A record longer than SendBufferSize goes out as length-prefixed chunks.
                string message = new string('m', 500);
                // A SendBufferSize of 100 against a 500-character message forces the record to be
                // split.
                LogTestUtil.NewLogger("Udp.Split", NewUdpAppender(port, BinaryFormat.FITBinary, 100)).Error(message);
                List<byte> joined = new List<byte>();
                byte[] chunk;
                do
                {
                    chunk = Receive(receiver);
                    Assert.True(chunk.Length <= 100);
                    joined.AddRange(chunk);
                }
                while (joined.Count < 4 || joined.Count < 4 + BitConverter.ToInt32(joined.ToArray(), 0));
                Assert.True(joined.Count > 200);
                // The prefix, read by BitConverter in machine byte order, equals the byte count of
                // the record that follows it.
                Assert.Equal(joined.Count - 4, BitConverter.ToInt32(joined.ToArray(), 0));
                Assert.Equal(message, new FITBinaryFormatter().Deserialize(new MemoryStream(joined.Skip(4).ToArray())).RenderedMessage);
            }
        }

        [Fact]
        public void UdpBinaryAppender_MaxPayloadSize_ReplacesOversizedMessage()
        {
            using (UdpClient receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 5000;
                int port = ((IPEndPoint)receiver.Client.LocalEndPoint).Port;
                // A MaxPayloadSize of 400 lets the short message through but not the
                // 1000-character message with an exception.
                ILog log = LogTestUtil.NewLogger("Udp.Max", NewUdpAppender(port, BinaryFormat.FITBinary, 0, 400));

                log.Info("short");
                log.Info(new string('l', 1000), new Exception("dropped"));

                Assert.Equal("short", new FITBinaryFormatter().Deserialize(new MemoryStream(Receive(receiver))).RenderedMessage);
                LoggingEvent trimmed = new FITBinaryFormatter().Deserialize(new MemoryStream(Receive(receiver)));
                // The oversized event arrives with a marker message and no exception, but its
                // logger name is kept.
                Assert.Equal("<<TOO LONG FOR UDP>>", trimmed.RenderedMessage);
                Assert.Equal("", trimmed.GetExceptionString());
                Assert.Equal("Udp.Max", trimmed.LoggerName);
            }
        }

        [Fact]
        public void CallbackAppender_RaisesEvent_CustomPropertiesAppender_AddsFirstEventAndElapsedTime_ElapsedConverter()
        {
            // Naming the current thread as the main thread makes these events count as main-thread
            // logging, which is what sets LastMainThreadLogTime.
            CustomPropertiesAppender custom = new CustomPropertiesAppender { MainThreadName = Thread.CurrentThread.Name ?? Thread.CurrentThread.ManagedThreadId.ToString() };
            CallbackAppender callback = new CallbackAppender();
            List<LoggingEvent> raised = new List<LoggingEvent>();
            callback.LoggingEventLogged += (sender, e) => raised.Add(e);
            PatternLayout layout = new PatternLayout();
            layout.AddConverter("elapsed", typeof(ElapsedTimeConverter));
            layout.ConversionPattern = "%elapsed{HH:mm:ss.fff}|%message%newline";
            layout.ActivateOptions();
            StringWriter text = new StringWriter();
            // The custom appender comes first, so the properties it adds are already on the event
            // when the callback and text appenders see it.
            ILog log = LogTestUtil.NewLogger("Callback", custom, callback, new TextWriterAppender { Layout = layout, Writer = text });

            log.Info("one");
            log.Info("two");

            Assert.Equal(new[] { "one", "two" }, raised.Select(e => e.RenderedMessage));
            Assert.Equal(true, raised[0].Properties["IsFirstLoggingEvent"]);
            Assert.Null(raised[1].Properties["IsFirstLoggingEvent"]);
            TimeSpan elapsed = (TimeSpan)raised[0].Properties["ElapsedTime"];
            // ElapsedTime is the event time minus log4net's process start time.
            Assert.Equal(raised[0].TimeStamp - log4net.Util.SystemInfo.ProcessStartTime, elapsed);
            Assert.NotEqual(DateTime.MinValue, custom.LastMainThreadLogTime);
            string[] lines = text.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // The elapsed span is shown by adding it to DateTime.MinValue and formatting the
            // result. For example, 90.5 s gives "00:01:30.500".
            Assert.Equal((DateTime.MinValue + elapsed).ToString("HH:mm:ss.fff") + "|one", lines[0]);
            // The second event's elapsed time isn't captured, so only the shape of its line is
            // checked.
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d\|two$", lines[1]);
        }

        [Fact]
        public void FailSafeLogger_Log_AndTryDeleteOlderLogs_KeepsCurrentAndNewest()
        {
            string dataHome = LogTestUtil.NewTempFolder();
            // The variable is restored in finally, so only the FailSafeLogger constructor sees the
            // temporary data home.
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            FailSafeLogger logger;
            try
            {
                // LocalApplicationData is taken from XDG_DATA_HOME under Mono on Linux.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                logger = new FailSafeLogger();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            }

            logger.Log("first message");
            logger.Log("second message");
            // The logger creates exactly one folder under the data home and exactly one file in
            // it.
            string folder = Directory.GetDirectories(dataHome).Single();
            string current = Directory.GetFiles(folder).Single();
            // The file is named after the current date in yyyyMMdd form.
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + ".txt", Path.GetFileName(current));
            string[] lines = File.ReadAllLines(current);
            // Each line ends with two spaces followed by the message.
            Assert.EndsWith("  first message", lines[0]);
            Assert.EndsWith("  second message", lines[1]);

            // Four extra files dated one to four days back give TryDeleteOlderLogs some files to
            // keep and some to delete.
            for (int age = 1; age <= 4; age++)
            {
                string old = Path.Combine(folder, "old" + age + ".txt");
                File.WriteAllText(old, "x");
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-age));
            }
            logger.TryDeleteOlderLogs(2);

            // With a count of 2, the current file and the two newest old files stay. Ordinal order
            // puts the current file, whose name starts with digits, before "old1.txt".
            Assert.Equal(new[] { Path.GetFileName(current), "old1.txt", "old2.txt" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Directory.Delete(dataHome, true);
        }
    }
}
