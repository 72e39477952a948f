using System;
using System.IO;
using System.Text;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SST;
using EVTARA.FIT.SST.MCOSST;
using log4net.Config;

namespace Example
{
    /// <summary>
    /// Exchanges one request and reply over TCP on 127.0.0.1, logs what it does to a rolling
    /// log file and prints the reply serialized as MCOSST JSON.
    /// Usage: Example.exe [port] [logFolder]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Single quotes keep the XML readable inside a C# string, and Main turns them into double
        /// quotes; {0} receives the log folder through string.Format, so any literal brace added
        /// here must be doubled.
        /// </summary>
        private const string LogConfig =
            "<log4net>" +
            "  <appender name='File' type='EVTARA.FIT.Logging.EVTARARollingFileAppender, EVTARAFITLogging'>" +
            "    <FileFolder value='{0}' />" +
            "    <FileName value='Example.log' />" +
            "    <Format value='PlainText' />" +
            "    <layout type='log4net.Layout.PatternLayout'><conversionPattern value='%date %-5level %logger - %message%newline' /></layout>" +
            "  </appender>" +
            "  <root><level value='DEBUG' /><appender-ref ref='File' /></root>" +
            "</log4net>";

        /// <summary>
        /// Carries the reply map into the serializer, which takes IObjectMappable objects.
        /// </summary>
        private class Reply : IObjectMappable
        {
            /// <summary>
            /// Must be set before serializing, since MapTo dereferences it; a null map throws
            /// there.
            /// </summary>
            public IPropertyMap Data;

            public void MapTo(IObjectMap data)
            {
                Data.Copy(data);
            }
        }

        public static int Main(string[] args)
        {
            // A missing first argument gives port 50123, and a non-numeric one makes int.Parse
            // throw before anything is logged.
            int port = args.Length > 0 ? int.Parse(args[0]) : 50123;
            string logFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "EVTARAFITExample");
            Directory.CreateDirectory(logFolder);

            // The folder is inserted before the quote swap, so the swap also applies to the path.
            string config = string.Format(LogConfig, logFolder).Replace('\'', '"');
            XmlConfigurator.Configure(new MemoryStream(Encoding.UTF8.GetBytes(config)));
            ILogger log = LoggingService.GetLogger(typeof(Program));
            log.Info("Example started on port " + port);

            TCPServerStream server = new TCPServerStream("127.0.0.1", port);
            // Start returning false ends the run with exit code 1 before any client is made.
            if (!server.Start())
            {
                Console.WriteLine("Port {0} is not available.", port);
                return 1;
            }
            ManualResetEvent connected = new ManualResetEvent(false);
            server.Connected += (s, e) => connected.Set();

            TCPClientStream client = new TCPClientStream("127.0.0.1", port);
            client.Start();
            // Waits at most 5000 ms for the Connected handler to signal, and the result of the
            // wait is not checked.
            connected.WaitOne(5000);

            // The server answers each line it reads with a reply line.
            StringStream serverText = new StringStream(server) { EndingTxChars = "\n", SplitRxOnLineBreaks = true, LineBreakChars = new[] { '\n' } };
            // Empty lines, such as those left when a split falls on the trailing line break, are
            // skipped; "PING 1" is answered with "PONG PING 1".
            serverText.MessageReceived += (s, msg) =>
            {
                if (msg.Length > 0)
                {
                    log.Debug("Server received: " + msg);
                    serverText.Send("PONG " + msg);
                }
            };

            StringStream clientText = new StringStream(client) { EndingTxChars = "\n", SplitRxOnLineBreaks = true, LineBreakChars = new[] { '\n' } };
            MessageSynchronizer<string> sync = new MessageSynchronizer<string>(clientText);
            // Only a line starting with "PONG" completes the wait, so here reply.Message is "PONG
            // PING 1".
            IReceivedMessage<string> reply = sync.SendAndReceive("PING 1", m => m.StartsWith("PONG"), 5000);
            if (reply.TimedOut)
            {
                log.Error("No reply within 5 s");
                Console.WriteLine("No reply within 5 s.");
                return 1;
            }
            log.Info("Client received: " + reply.Message);
            Console.WriteLine("Sent \"PING 1\" from a TCPClientStream, got \"{0}\" back from a TCPServerStream.", reply.Message);

            PropertyMap map = new PropertyMap();
            map.SetString("reply", reply.Message);
            map.SetInt("port", port);
            map.SetDate("received", DateTime.Now);

            MCOSSTSerializer serializer = new MCOSSTSerializer();
            serializer.Serialize(new Reply { Data = map });
            Console.WriteLine("The reply as MCOSST JSON:");
            Console.WriteLine(serializer.GetRawJSON(true));

            // The synchronizer is disposed before the client stream it listens to, and the client
            // before the server.
            sync.Dispose();
            client.Dispose();
            server.Dispose();
            log.Info("Example finished");
            // Shutting log4net down closes the file appender so the log is complete before its
            // path is printed.
            log4net.LogManager.Shutdown();
            Console.WriteLine("Log written to {0}", Path.Combine(logFolder, "Example.log"));
            return 0;
        }
    }
}
