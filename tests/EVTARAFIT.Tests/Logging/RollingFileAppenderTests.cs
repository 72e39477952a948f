/*
 * Drives EVTARARollingFileAppender through each StreamFormat and through its static helpers. Each
 * test writes into a fresh temporary folder named through environment variables that the appender
 * expands. It then shuts the repository down so the files are complete, and reads the result. Text
 * formats are read as lines with a header and layout output, while binary formats are read back
 * through OpenLogFile. Other tests cover minimal locking, SaveLogFile with metadata, a
 * GZip-compressed stream, the field layout of SerializeToString, and size-based rolling where
 * backups are compressed and pruned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using EVTARA.FIT.Logging;
using log4net;
using log4net.Core;
using log4net.Layout;
using Xunit;

namespace EVTARAFIT.Tests.Logging
{
    public class RollingFileAppenderTests
    {
        /// <summary>
        /// Environment variables are process-wide, so they are set again on every call and the
        /// latest folder wins.
        /// </summary>
        private static EVTARARollingFileAppender NewAppender(string folder, StreamFormat format, log4net.Appender.FileAppender.LockingModelBase lockingModel = null)
        {
            // The folder is given as two environment variables; each is expanded.
            Environment.SetEnvironmentVariable("EVTARA_TEST_PARENT", Path.GetDirectoryName(folder));
            Environment.SetEnvironmentVariable("EVTARA_TEST_NAME", Path.GetFileName(folder));
            EVTARARollingFileAppender appender = new EVTARARollingFileAppender
            {
                FileFolder = "%EVTARA_TEST_PARENT%" + Path.DirectorySeparatorChar + "%EVTARA_TEST_NAME%",
                FileName = "app.log",
                FileHeader = "HEADER",
                Format = format,
                Encoding = Encoding.UTF8,
                Layout = new PatternLayout("%level %logger %message%newline"),
                LockingModel = lockingModel,
            };
            appender.ActivateOptions();
            return appender;
        }

        [Fact]
        public void RollingFileAppender_EachFormat_WritesFile_BinaryFormatsReadBackWithOpenLogFile()
        {
            // Every StreamFormat value gets its own folder, logger and appender.
            foreach (StreamFormat format in Enum.GetValues(typeof(StreamFormat)))
            {
                string folder = LogTestUtil.NewTempFolder();
                EVTARARollingFileAppender appender = NewAppender(folder, format);
                ILog log = LogTestUtil.NewLogger("Rolling." + format, appender);
                log.Info("first");
                log.Warn("second", new IOException("disk"));
                // Shutting the repository down closes the appender, so the file is complete before
                // it is read.
                log.Logger.Repository.Shutdown();

                string path = Path.Combine(folder, "app.log");
                Assert.True(File.Exists(path), format.ToString());
                IList<LoggingEvent> events;
                if (format == StreamFormat.PlainText || format == StreamFormat.JDSUQTW)
                {
                    string text = File.ReadAllText(path, Encoding.UTF8);
                    if (format == StreamFormat.JDSUQTW)
                    {
                        Assert.DoesNotContain("first", text);
                        // Undoes the JDSUQTW encoding by complementing every character except line
                        // ends, as its writer does.
                        text = new string(text.Select(c => c == '\r' || c == '\n' ? c : (char)~c).ToArray());
                    }
                    string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal("HEADER", lines[0]);
                    Assert.Equal("INFO Rolling." + format + " first", lines[1]);
                    Assert.Equal("WARN Rolling." + format + " second", lines[2]);
                    // OpenLogFile rejects the text formats.
                    Assert.False(EVTARARollingFileAppender.OpenLogFile(path, out events), format.ToString());
                }
                else
                {
                    // Read as UTF-16, a binary file doesn't reveal the message text.
                    Assert.DoesNotContain("first", File.ReadAllText(path, Encoding.Unicode));
                    Assert.True(EVTARARollingFileAppender.OpenLogFile(path, out events), format.ToString());
                    Assert.Equal(new[] { "first", "second" }, events.Select(e => e.RenderedMessage));
                    Assert.Equal(new[] { Level.Info, Level.Warn }, events.Select(e => e.Level));
                    Assert.Equal("Rolling." + format, events[0].LoggerName);
                    Assert.Contains("disk", events[1].GetExceptionString());
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RollingFileAppender_BinaryFormatsWithMinimalLock_ReleaseFileAfterHeaderAndEachEvent()
        {
            foreach (StreamFormat format in new[] { StreamFormat.Binary, StreamFormat.FITBinary })
            {
                string folder = LogTestUtil.NewTempFolder();
                string path = Path.Combine(folder, "app.log");
                EVTARARollingFileAppender appender = NewAppender(folder, format, new log4net.Appender.FileAppender.MinimalLock());
                // Another writer may open the file between the header and each event.
                File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite).Dispose();
                ILog log = LogTestUtil.NewLogger("Minimal." + format, appender);
                log.Info("first");
                // The same check is made after the first event, before the second one is written.
                File.Open(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite).Dispose();
                log.Info("second");
                log.Logger.Repository.Shutdown();

                IList<LoggingEvent> events;
                // Both events must still be readable even though the file was reopened for each
                // one.
                Assert.True(EVTARARollingFileAppender.OpenLogFile(path, out events), format.ToString());
                Assert.Equal(new[] { "first", "second" }, events.Select(e => e.RenderedMessage));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RollingFileAppender_SaveLogFileThenOpenLogFile_RoundTripsEventsAndMetadata()
        {
            string folder = LogTestUtil.NewTempFolder();
            string path = Path.Combine(folder, "saved.log");
            LoggingEvent[] saved =
            {
                new LoggingEvent(typeof(RollingFileAppenderTests), null, "Saved.A", Level.Debug, "one", null),
                new LoggingEvent(typeof(RollingFileAppenderTests), null, "Saved.B", Level.Error, "two", new ArgumentException("bad")),
            };

            // The caller's metadata is stored alongside the events.
            EVTARARollingFileAppender.SaveLogFile(saved, path, new Dictionary<string, object> { { "Device", "OTDR-1" } });

            IList<LoggingEvent> events;
            IDictionary<string, object> metadata;
            Assert.True(EVTARARollingFileAppender.OpenLogFile(path, out events, out metadata));
            Assert.Equal(new[] { "one", "two" }, events.Select(e => e.RenderedMessage));
            Assert.Equal(new[] { "Saved.A", "Saved.B" }, events.Select(e => e.LoggerName));
            Assert.Equal(new[] { Level.Debug, Level.Error }, events.Select(e => e.Level));
            Assert.Contains("bad", events[1].GetExceptionString());
            Assert.Equal("OTDR-1", metadata["Device"]);
            // The saved metadata also carries a "BinaryFormat" entry that the caller did not pass.
            Assert.Equal("Bitwise Complement", metadata["BinaryFormat"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RollingFileAppender_OpenLogFile_GzipHeaderReadToTheEnd_UnexpectedTypeNotRead()
        {
            string folder = LogTestUtil.NewTempFolder();
            string path = Path.Combine(folder, "gzip.log");
            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream file = File.Create(path))
            {
                // The metadata dictionary is written uncompressed, and the events follow inside a
                // GZip stream on the same file.
                formatter.Serialize(file, new Dictionary<string, object> { { "Version", new Version("1.0") }, { "Compression", "GZip" } });
                using (GZipStream gzip = new GZipStream(file, CompressionMode.Compress))
                {
                    foreach (string message in new[] { "one", "two", "three" })
                    {
                        LoggingEvent e = new LoggingEvent(typeof(RollingFileAppenderTests), null, "Gzip", Level.Info, message, null);
                        // Fix = All captures all of the event's volatile data before
                        // serialization.
                        e.Fix = FixFlags.All;
                        formatter.Serialize(gzip, e);
                    }
                }
            }
            IList<LoggingEvent> events;
            IDictionary<string, object> metadata;
            Assert.True(EVTARARollingFileAppender.OpenLogFile(path, out events, out metadata));
            Assert.Equal(new[] { "one", "two", "three" }, events.Select(e => e.RenderedMessage));
            Assert.Equal("GZip", metadata["Compression"]);

            // A header holding a type that log files don't hold is not read.
            using (FileStream file = File.Create(path))
            {
                // An ArrayList under "Version" is not a type the reader accepts, so nothing is
                // read and metadata comes back null.
                formatter.Serialize(file, new Dictionary<string, object> { { "Version", new System.Collections.ArrayList() } });
            }
            Assert.False(EVTARARollingFileAppender.OpenLogFile(path, out events, out metadata));
            Assert.Null(metadata);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RollingFileAppender_SerializeToString_FixFlagsWithoutLocationOrProperties()
        {
            string folder = LogTestUtil.NewTempFolder();
            EVTARARollingFileAppender appender = NewAppender(folder, StreamFormat.PlainText);
            // SerializeToString is static but follows the flags of the activated appender.
            // "Message" alone leaves the other fields empty.
            appender.FixFlagsString = "Message";
            appender.ActivateOptions();
            try
            {
                // Fields are separated by the private-use character U+ECEC.
                string[] fields = EVTARARollingFileAppender.SerializeToString(
                    new LoggingEvent(typeof(RollingFileAppenderTests), null, "Text", Level.Warn, "hello", null)).Split('\uECEC');
                // Fields 4 to 6 are empty because their flags were not set. The logger name and
                // message, at 8 and 9, are kept.
                Assert.Equal(new[] { "", "", "" }, fields.Skip(4).Take(3));
                Assert.Equal(new[] { "Text", "hello" }, fields.Skip(8).Take(2));
            }
            finally
            {
                // The full flag list is restored and activated again, so later calls see the
                // normal fields.
                appender.FixFlagsString = "Message|ThreadName|LocationInfo|Exception|Properties";
                appender.ActivateOptions();
                appender.Close();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RollingFileAppender_RollingWithMaxBackupCount_CompressesAndPrunesBackups()
        {
            string folder = LogTestUtil.NewTempFolder();
            // The folder is given as a special folder followed by a variable holding the way from there to the temp folder.
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Adds one "/.." per segment of the home path, which walks back to the root, so home +
            // up + folder resolves to the temp folder. For example, "/home/u" gives "/../..", and
            // "/home/u/../../tmp/x" is "/tmp/x".
            string up = string.Concat(home.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(s => "/.."));
            Environment.SetEnvironmentVariable("EVTARA_TEST_LOG_FOLDER", up + folder);
            EVTARARollingFileAppender appender = new EVTARARollingFileAppender
            {
                FileFolder = "%Environment.SpecialFolder.UserProfile%%EVTARA_TEST_LOG_FOLDER%",
                FileName = "roll.log",
                Format = StreamFormat.PlainText,
                Layout = new PatternLayout("%message%newline"),
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "1KB",
                MaxSizeRollBackups = 10,
                MaxBackupCount = 2,
            };
            appender.ActivateOptions();
            // OnlyOnceErrorHandler disables itself after the first reported error, so still being
            // enabled means activation reported none.
            Assert.True(((log4net.Util.OnlyOnceErrorHandler)appender.ErrorHandler).IsEnabled, "an error was reported");
            ILog log = LogTestUtil.NewLogger("Roll", appender);
            // Backups are the files named "roll.log" followed by a dot and a suffix; the live file
            // is left out.
            Func<string[]> backups = () => Directory.GetFiles(folder).Where(f => Path.GetFileName(f).StartsWith("roll.log.")).ToArray();
            // Reads up to the first four bytes as ASCII. A file that can't be opened gives null
            // instead of failing the test.
            Func<string, string> head = f =>
            {
                try
                {
                    using (FileStream s = File.OpenRead(f))
                    {
                        byte[] b = new byte[4];
                        return Encoding.ASCII.GetString(b, 0, s.Read(b, 0, 4));
                    }
                }
                catch (IOException)
                {
                    return null;
                }
            };
            for (int i = 0; i < 8; i++)
            {
                // Each message is about 600 characters, so two of them exceed the 1KB limit and
                // rolls repeat over the loop.
                log.Info(i + new string('x', 600));
                // Each roll starts a backup pass; let it finish before the next roll.
                Assert.True(LogTestUtil.WaitFor(() => backups().Length <= 2 && backups().All(f => head(f) == "GZIP")),
                    string.Join(", ", backups().Select(f => Path.GetFileName(f) + ":" + head(f))));
            }
            log.Logger.Repository.Shutdown();

            // After eight writes exactly two backups are left.
            Assert.Equal(2, backups().Length);
            using (FileStream newest = File.OpenRead(Path.Combine(folder, "roll.log.1")))
            {
                // Skips the four-byte GZIP marker so that GZipStream starts at the compressed
                // data.
                newest.Position = 4;
                Assert.Contains("xxxx", new StreamReader(new GZipStream(newest, CompressionMode.Decompress)).ReadToEnd());
            }
            Assert.True(File.Exists(Path.Combine(folder, "roll.log")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RollingFileAppender_FITBinaryFormat_RollsBySize()
        {
            string folder = LogTestUtil.NewTempFolder();
            EVTARARollingFileAppender appender = NewAppender(folder, StreamFormat.FITBinary);
            appender.RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size;
            appender.MaximumFileSize = "1KB";
            appender.MaxSizeRollBackups = 2;
            appender.ActivateOptions();
            ILog log = LogTestUtil.NewLogger("RollFIT", appender);
            for (int i = 0; i < 8; i++)
            {
                // Each 1100-character message is above the 1KB limit on its own, so the binary
                // file has to roll.
                log.Info(i + new string('x', 1100));
            }
            log.Logger.Repository.Shutdown();

            // The folder listing serves as the failure message.
            Assert.True(File.Exists(Path.Combine(folder, "app.log.1")), string.Join(", ", Directory.GetFiles(folder).Select(Path.GetFileName)));
            Directory.Delete(folder, true);
        }
    }
}
