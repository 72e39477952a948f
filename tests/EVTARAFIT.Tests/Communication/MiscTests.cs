/*
 * Tests smaller communication utilities. These are a data-rate sampler that writes CSV, the static
 * ByteArrayPool, the PollingMessageStream base driven by a blocking queue, and TcpBinaryAppender,
 * which sends serialized log4net events over TCP. Tests that create files, sockets or appenders
 * undo them in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;
using log4net;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Xunit;

namespace EVTARAFIT.Tests.Communication
{
    public class MiscTests
    {
        /// <summary>
        /// A polling stream whose PollNext blocks on the queue, so Send loops each message straight
        /// back as a received one. Once the queue is completed and empty, Take throws
        /// InvalidOperationException.
        /// </summary>
        private class QueuePollingStream : PollingMessageStream<string>
        {
            public readonly BlockingCollection<string> Source = new BlockingCollection<string>();
            protected override bool OpenImpl() { return true; }
            protected override string PollNext() { return Source.Take(); }
            public override void Send(string msg) { Source.Add(msg); }
        }

        [Fact]
        public void DataRateMeasurer_SamplesBytesWhileSampling_SaveDataWritesCsv()
        {
            string file = Path.Combine(Path.GetTempPath(), "rate-" + Guid.NewGuid().ToString("N") + ".csv");
            var loop = new StreamLoopback<byte[]>();
            // The 50 bytes sent before StartSampling are not counted, so the rows must add up to
            // 100 + 200 + 300 = 600.
            using (var measurer = new DataRateMeasurer(loop.Left))
            {
                loop.Right.Send(new byte[50]);
                measurer.StartSampling();
                loop.Right.Send(new byte[100]);
                loop.Right.Send(new byte[200]);
                // The sleeps spread the bytes over several sample periods, which yields at least
                // three rows.
                Thread.Sleep(250);
                loop.Right.Send(new byte[300]);
                Thread.Sleep(400);
                measurer.SaveData(file);
            }
            try
            {
                var lines = File.ReadAllLines(file);
                Assert.Equal("Elapsed Time, Delta Time, Bytes Sampled, Data Rate", lines[0]);
                var rows = lines.Skip(1).Select(l => l.Split(',').Select(f => f.Trim()).ToArray()).ToArray();
                Assert.True(rows.Length >= 3);
                Assert.Equal(600, rows.Sum(r => int.Parse(r[2])));
                int prev = 0;
                foreach (var r in rows)
                {
                    // Each Delta Time must equal the change in Elapsed Time from the previous row,
                    // with the first row measured from 0.
                    Assert.Equal(int.Parse(r[0]) - prev, int.Parse(r[1]));
                    prev = int.Parse(r[0]);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ByteArrayPool_ReusesReleasedLargeArraysZeroed_AtMost16PerSize_SmallArraysNotPooled()
        {
            // An array of 4099 bytes is pooled: the released array comes back on the next request
            // of that size, cleared to zero. A further request gets a different array.
            var big = ByteArrayPool.Next(4099);
            big[0] = 7;
            ByteArrayPool.Release(big);
            var again = ByteArrayPool.Next(4099);
            Assert.Same(big, again);
            Assert.Equal(0, again[0]);
            Assert.NotSame(again, ByteArrayPool.Next(4099));

            // A size's queue keeps at most 16 released arrays.
            var released = Enumerable.Range(0, 17).Select(i => ByteArrayPool.Next(5003)).ToArray();
            foreach (var a in released) { ByteArrayPool.Release(a); }
            // Of the 17 released arrays one is not kept, so only 16 of the next 17 requests return
            // one of them.
            Assert.Equal(16, Enumerable.Range(0, 17).Count(i => released.Contains(ByteArrayPool.Next(5003))));

            // A 16-byte array is not pooled, so releasing it does not make the next request return
            // it.
            var small = ByteArrayPool.Next(16);
            ByteArrayPool.Release(small);
            Assert.NotSame(small, ByteArrayPool.Next(16));
        }

        [Fact]
        public void PollingMessageStream_RaisesPolledMessages_PollFailureDisposes()
        {
            var stream = new QueuePollingStream();
            var got = new Inbox<string>();
            bool disposed = false;
            stream.MessageReceived += got.Add;
            stream.Disposed += (s, e) => disposed = true;

            Assert.True(stream.Open());
            Assert.True(stream.IsPolling);
            stream.Send("a");
            stream.Send("b");
            Assert.True(got.WaitCount(2));
            Assert.Equal(new[] { "a", "b" }, got.Items);

            // Take fails once adding is complete, which ends polling and disposes the stream.
            stream.Source.CompleteAdding();
            Assert.True(Wait.Until(() => disposed));
            Assert.False(stream.IsOpen);
            Assert.False(stream.IsPolling);
            Assert.Throws<ObjectDisposedException>(() => stream.Open());
        }

        [Fact]
        public void TcpBinaryAppender_SendsLoggingEventsToTcpListener_Deserialisable()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string name = "CommTest.Tcp." + Guid.NewGuid().ToString("N");
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggingService).Assembly);
            var logger = (Logger)hierarchy.GetLogger(name);
            // Port 0 lets the OS pick a free port, which is handed to the appender as text. The
            // PatternLayout "%m" renders only the message.
            var appender = new TcpBinaryAppender { RemoteAddress = "127.0.0.1", RemotePort = ((IPEndPoint)server.LocalEndpoint).Port.ToString(), Layout = new PatternLayout("%m") };
            try
            {
                appender.ActivateOptions();
                logger.Level = Level.All;
                logger.AddAppender(appender);
                hierarchy.Configured = true;
                using (var conn = server.AcceptTcpClient())
                {
                    // The reader deserializes a single LoggingEvent from the accepted connection
                    // with BinaryFormatter, on a separate task, so the test can keep logging while
                    // it waits.
                    var reader = Task.Run(() => (LoggingEvent)new BinaryFormatter().Deserialize(conn.GetStream()));
                    var log = LoggingService.GetLogger(name);
                    var sw = Stopwatch.StartNew();
                    // Events logged before the background connect completes are dropped, so log until one arrives.
                    do { log.Warn("hello over tcp"); } while (!reader.Wait(100) && sw.ElapsedMilliseconds < 5000);

                    Assert.Equal("hello over tcp", reader.Result.RenderedMessage);
                    Assert.Equal(name, reader.Result.LoggerName);
                    Assert.Equal(Level.Warn, reader.Result.Level);
                }
            }
            finally
            {
                // The appender is removed so that other tests' events in the shared repository do
                // not reach it.
                logger.RemoveAppender(appender);
                server.Stop();
            }
        }
    }
}
