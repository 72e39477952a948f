/*
 * Drives the message-stream plumbing through in-memory StreamLoopback pairs. Each test wires one
 * end of a loopback to the component under test, pushes messages in from the other end, and
 * asserts what the subscribed inboxes and the far end receive. The tests cover joining, routing
 * and gating streams, string and fixed-size byte adapters, queued delivery on worker threads, and
 * logging of traffic. They also check how Detach and Dispose walk a chain of nested adapters. Each
 * test builds its own streams. The logging test shares the LoggingService log4net repository, so
 * it uses a uniquely named logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace EVTARAFIT.Tests.Communication
{
    public class AdapterTests
    {
        /// <summary>
        /// Minimal send-only adapter. The constructor registers the inner string stream with
        /// AdaptProtected, and Send passes each int down as its decimal text, so 42 goes out as
        /// "42".
        /// </summary>
        private class IntSender : SendMessageAdapter<int, string>
        {
            public IntSender(ISendMessage<string> inner) { AdaptProtected(inner); }
            public override void Send(int msg) { InnerStream.Send(msg.ToString()); }
        }

        /// <summary>
        /// Receive-only counterpart. Each inner string is run through int.Parse and raised outward,
        /// so a non-numeric message would throw FormatException inside the inner stream's event.
        /// </summary>
        private class IntReceiver : ReceiveMessageAdapter<int, string>
        {
            public IntReceiver(IReceiveMessage<string> inner) { AdaptProtected(inner); }
            protected override void OnInnerMessageReceived(string msg) { RaiseOuterMessageReceived(int.Parse(msg)); }
        }

        [Fact]
        public void StreamLoopback_StreamController_StreamJoiner_PassMessagesBetweenEnds()
        {
            // A loopback built with a connection string and a type reports them on both of its
            // ends. The parameterless loopback serves only as the far side here.
            var a = new StreamLoopback<string>("a", ConnectionType.TCP);
            var b = new StreamLoopback<string>();
            var atALeft = new Inbox<string>();
            var atBRight = new Inbox<string>();
            // The handlers are on the outer ends, so anything they see must have crossed the
            // joiner between a.Right and b.Left.
            a.Left.MessageReceived += atALeft.Add;
            b.Right.MessageReceived += atBRight.Add;
            Assert.True(a.Right.IsOpen);
            Assert.Equal("a", a.Right.ConnectionString);
            Assert.Equal(ConnectionType.TCP, a.Left.ConnectionType);

            // The joiner links a.Right and b.Left in both directions: "x" sent into a.Left reaches
            // b.Right, and "y" travels back to a.Left.
            var joiner = new StreamJoiner<string>(a.Right, b.Left);
            a.Left.Send("x");
            b.Right.Send("y");
            Assert.Equal(new[] { "x" }, atBRight.Items);
            Assert.Equal(new[] { "y" }, atALeft.Items);
            // A disabled joiner drops traffic rather than holding it, so "off" never shows up at
            // b.Right even after re-enabling. After Detach(false) the ends are no longer linked,
            // so "detached" is lost as well.
            joiner.IsEnabled = false;
            a.Left.Send("off");
            joiner.IsEnabled = true;
            joiner.Detach(false);
            a.Left.Send("detached");
            Assert.Equal(new[] { "x" }, atBRight.Items);

            // Whether the controller opens is decided by its OpenCalled handlers. Setting e.Value
            // to false makes Open return false, and Send on a closed controller drops the message
            // without raising MessageSent.
            var controller = new StreamController<string>();
            var sent = new Inbox<string>();
            controller.MessageSent += sent.Add;
            controller.OpenCalled += (s, e) => e.Value = false;
            Assert.False(controller.Open());
            controller.Send("dropped");
            // Setting IsOpen directly bypasses OpenCalled, so "kept" is raised as sent.
            controller.IsOpen = true;
            controller.Send("kept");
            Assert.Equal(new[] { "kept" }, sent.Items);
        }

        [Fact]
        public void StreamRouter_MergesInputs_FansOutToOutputs_AddRemoveNames()
        {
            // Three loopbacks named A, B and C, of which only A is USB. This later makes the
            // router's ConnectionType the flag union USB | TCP.
            var loops = new[] { "A", "B", "C" }.Select(n => new StreamLoopback<string>(n, n == "A" ? ConnectionType.USB : ConnectionType.TCP)).ToArray();
            var router = new StreamRouter<string>();
            // far[i] records what reaches the right end of loop i, which is whatever the router
            // sent out through stream i.
            var far = loops.Select(l => { var i = new Inbox<string>(); l.Right.MessageReceived += i.Add; return i; }).ToArray();
            router.AddStream("a", loops[0].Left);
            router.AddStream("b", loops[1].Left);
            router.AddStream("c", loops[2].Left);
            var got = new Inbox<string>();
            // The handler also checks that the router itself, not one of its inner streams, is the
            // event sender.
            router.MessageReceived += (s, m) => { Assert.Same(router, s); got.Add(s, m); };

            // Inputs and outputs are separate sets: a and b are inputs, b and c are outputs.
            // Adding b as an input twice does not duplicate its messages, since got holds "2" only
            // once.
            router.AddInput("a");
            router.AddInput("b");
            router.AddInput("b");
            router.AddOutput("b");
            router.AddOutput("c");
            // Only inputs feed MessageReceived, so "3" from C is ignored. Send fans out to every
            // output, so "out" reaches B and C but not A.
            loops[0].Right.Send("1");
            loops[1].Right.Send("2");
            loops[2].Right.Send("3");
            router.Send("out");
            Assert.Equal(new[] { "1", "2" }, got.Items);
            Assert.Empty(far[0].Items);
            Assert.Equal(new[] { "out" }, far[1].Items);
            Assert.Equal(new[] { "out" }, far[2].Items);

            // With a no longer an input and c no longer an output, "4" from A is dropped and
            // "out2" reaches B only. far[2] therefore keeps its single "out".
            router.RemoveInput("a");
            router.RemoveOutput("c");
            loops[0].Right.Send("4");
            router.Send("out2");
            Assert.Equal(new[] { "1", "2" }, got.Items);
            Assert.Single(far[2].Items);

            // SetInput replaces the whole input set with c, so "5" from B is ignored while "6"
            // from C arrives. ConnectionString joins the streams' connection strings in insertion
            // order, separated by ", ".
            router.SetInput("c");
            loops[1].Right.Send("5");
            loops[2].Right.Send("6");
            Assert.Equal(new[] { "1", "2", "6" }, got.Items);
            Assert.Equal(new[] { "c" }, router.Inputs);
            Assert.Equal("A, B, C", router.ConnectionString);
            Assert.Equal(ConnectionType.USB | ConnectionType.TCP, router.ConnectionType);

            // Removing a stream also drops it from the input set and lowers StreamCount from 3 to
            // 2. AddOutput with an unmapped name throws ArgumentException, and so does AddStream
            // with a name already in use.
            Assert.True(router.RemoveStream("c"));
            Assert.Empty(router.Inputs);
            Assert.Equal(2, router.StreamCount);
            Assert.Throws<ArgumentException>(() => router.AddOutput("c"));
            Assert.Throws<ArgumentException>(() => router.AddStream("a", loops[2].Left));

            // A removed output name is not sent to again when the name is mapped anew.
            Assert.True(router.RemoveStream("b"));
            router.AddStream("b", loops[2].Left);
            router.Send("out3");
            Assert.Single(far[2].Items);
        }

        [Fact]
        public void StringStream_ConverterAdapter_EncodingSplitTrim_SendAndReceiveMessageAdapters()
        {
            // The far end decodes each packet as UTF-8, so the test sees exactly the text that
            // went on the wire.
            var loop = new StreamLoopback<byte[]>();
            var wire = new List<string>();
            loop.Right.MessageReceived += (s, m) => wire.Add(Encoding.UTF8.GetString(m));
            // AutoTrim trims outgoing and incoming text, EndingTxChars is appended to each sent
            // string, and SplitRxOnLineBreaks splits received text into lines.
            var strings = new StringStream(loop.Left) { AutoTrim = true, EndingTxChars = "\r\n", SplitRxOnLineBreaks = true };
            var rx = new Inbox<string>();
            strings.MessageReceived += rx.Add;

            // Trace: "  RUN " is trimmed to "RUN" and then gets "\r\n". With AutoTrim off,
            // "GO\r\n" still reaches the wire once, so the ending is not appended to text that
            // already ends with it.
            strings.Send("  RUN ");
            strings.AutoTrim = false;
            strings.Send("GO\r\n");
            Assert.Equal(new[] { "RUN\r\n", "GO\r\n" }, wire);
            strings.AutoTrim = true;
            // " A \r\nB" becomes "A", "", "B". CR and LF are split separately, which leaves an
            // empty entry between them, and each piece is then trimmed.
            loop.Right.Send(Encoding.UTF8.GetBytes(" A \r\nB"));
            Assert.Equal(new[] { "A", "", "B" }, rx.Items);
            // After switching to UTF-16 with splitting off, trimming removes the trailing "\n" and
            // the non-ASCII text decodes intact. Encoding rejects null with ArgumentNullException.
            strings.Encoding = Encoding.Unicode;
            strings.SplitRxOnLineBreaks = false;
            loop.Right.Send(Encoding.Unicode.GetBytes("\u00e9t\u00e9\n"));
            Assert.Equal("\u00e9t\u00e9", rx.Items.Last());
            Assert.Throws<ArgumentNullException>(() => strings.Encoding = null);

            var ints = new StreamLoopback<string>();
            var intWire = new Inbox<string>();
            ints.Right.MessageReceived += intWire.Add;
            // The sender and the receiver adapt the same loopback end, one for each direction.
            var tx = new IntSender(ints.Left);
            var intRx = new IntReceiver(ints.Left);
            var got = new Inbox<int>();
            intRx.MessageReceived += got.Add;
            // 42 leaves as "42", and "7" from the far end is parsed back to the int 7.
            tx.Send(42);
            ints.Right.Send("7");
            Assert.Equal(new[] { "42" }, intWire.Items);
            Assert.Equal(new[] { 7 }, got.Items);

            // The synchronizer reaches both adapters through IDetachable.
            new MessageSynchronizer<int>(tx, intRx).Detach(true);
            // Detach(true) cleared InnerStream on both adapters. Disposing an IntReceiver then
            // disposes the loopback end it adapted, as the IsDisposed check shows.
            Assert.Null(tx.InnerStream);
            Assert.Null(intRx.InnerStream);
            using (var owner = new IntReceiver(ints.Left)) { }
            Assert.True(ints.Left.IsDisposed);
        }

        [Fact]
        public void BufferedByteStreamAdapter_RechunksSendAndReceiveIntoFixedSizePackets()
        {
            var loop = new StreamLoopback<byte[]>();
            var wire = new List<byte[]>();
            // Both ends keep the arrays they are given, uncopied.
            loop.Right.MessageReceived += (s, m) => wire.Add(m);
            // Sends are re-chunked into 4-byte packets and receives into 3-byte packets. An
            // incomplete tail is held until more bytes arrive.
            var buffered = new BufferedByteStreamAdapter(loop.Left, 4, 3);
            var rx = new List<byte[]>();
            buffered.MessageReceived += (s, m) => rx.Add(m);

            // One byte alone is short of a packet, so it stays pending and nothing reaches the
            // wire yet.
            buffered.Send(new byte[] { 1 });
            Assert.Empty(wire);
            // With {1} pending, the nine bytes yield 1..4 and 5..8 on the wire and leave 9 and 10
            // pending.
            buffered.Send(new byte[] { 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            // An exact-size packet while bytes are pending is re-chunked, not passed ahead of them.
            buffered.Send(new byte[] { 11, 12, 13, 14 });
            // 11..14 then completes 9..12 and leaves 13 and 14 pending, which is why only three
            // packets are expected.
            Assert.Equal(new[] { new byte[] { 1, 2, 3, 4 }, new byte[] { 5, 6, 7, 8 }, new byte[] { 9, 10, 11, 12 } }, wire);

            // Receive trace: 1 and 2 wait. 3..7 completes 1..3 and 4..6 and leaves 7 pending. 8
            // and 9 complete 7..9.
            loop.Right.Send(new byte[] { 1, 2 });
            loop.Right.Send(new byte[] { 3, 4, 5, 6, 7 });
            loop.Right.Send(new byte[] { 8, 9 });
            Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5, 6 }, new byte[] { 7, 8, 9 } }, rx);
        }

        [Fact]
        public void QueuedStreamAdapter_SendsAndRaisesInOrderOnItsWorkerThreads()
        {
            var loop = new StreamLoopback<int>();
            var wire = new Inbox<int>();
            loop.Right.MessageReceived += wire.Add;
            // Send and receive each pass through a queue served on worker threads, so both checks
            // wait for the counts before comparing.
            var queued = new QueuedStreamAdapter<int>(loop.Left);
            var rx = new Inbox<int>();
            queued.MessageReceived += rx.Add;
            // me is the test thread's id. Neither wire nor rx may record it, which shows the calls
            // ran on other threads.
            int me = Thread.CurrentThread.ManagedThreadId;

            for (int i = 0; i < 50; i++) { queued.Send(i); }
            loop.Right.Send(-1);
            loop.Right.Send(-2);
            Assert.True(wire.WaitCount(50));
            Assert.True(rx.WaitCount(2));
            // Order is kept across the queues: 0..49 arrive in sending order, and -1, -2 in
            // receiving order.
            Assert.Equal(Enumerable.Range(0, 50), wire.Items);
            Assert.Equal(new[] { -1, -2 }, rx.Items);
            Assert.DoesNotContain(me, wire.Threads);
            Assert.DoesNotContain(me, rx.Threads);

            // Disposing the queued adapter also disposes its inner loopback end. A Send after that
            // throws InvalidOperationException.
            queued.Dispose();
            Assert.True(loop.Left.IsDisposed);
            Assert.Throws<InvalidOperationException>(() => queued.Send(1));
        }

        [Fact]
        public void ByteStreamLoggingAdapter_WritesReadAndWriteLinesThroughLoggingService_TextAndHex()
        {
            // A unique logger name keeps this test's events apart in the repository shared with
            // other tests.
            string name = "CommTest.Bytes." + Guid.NewGuid().ToString("N");
            var memory = new MemoryAppender();
            memory.ActivateOptions();
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggingService).Assembly);
            var logger = (Logger)hierarchy.GetLogger(name);
            // Level.All lets the adapter's Trace-level lines through to the memory appender.
            logger.Level = Level.All;
            logger.AddAppender(memory);
            hierarchy.Configured = true;

            var loop = new StreamLoopback<byte[]>("COM9", ConnectionType.USB);
            var wire = new Inbox<byte[]>();
            loop.Right.MessageReceived += wire.Add;
            // TrimChars affects only the logged text: the log line reads "hi", while the wire
            // still gets "hi\r\n" unchanged.
            var logging = new ByteStreamLoggingAdapter(loop.Left, name) { TrimChars = new[] { '\r', '\n' } };
            var rx = new Inbox<byte[]>();
            logging.MessageReceived += rx.Add;

            logging.Send(Encoding.UTF8.GetBytes("hi\r\n"));
            // From here reads and writes are logged as hex bytes. Note the two spaces after
            // "Read:" in the expected line.
            logging.FormatAsHex = true;
            loop.Right.Send(new byte[] { 0x0A, 0xFF });
            // The prefix replaces the connection string at the head of the line, giving "> Write:
            // 41" for byte 0x41.
            logging.LoggedMessagePrefix = "> ";
            // With the filter on, the read {0xFF} is not logged but is still raised. That is why
            // rx holds two arrays while the log has only one Read line.
            logging.FilterNonASCIIArrays = true;
            loop.Right.Send(new byte[] { 0xFF });
            logging.Send(new byte[] { 0x41 });
            // With no inner stream and no prefix, Send still logs and drops the message.
            logging.LoggedMessagePrefix = null;
            logging.Detach(false);
            logging.Send(new byte[] { 0x42 });

            var events = memory.GetEvents();
            Assert.Equal(new[] { "COM9: Write: hi", "COM9: Read:  0A FF", "> Write: 41", ": Write: 42" }, events.Select(e => e.RenderedMessage));
            Assert.All(events, e => Assert.Equal(Level.Trace, e.Level));
            Assert.Equal(Encoding.UTF8.GetBytes("hi\r\n"), wire.Items[0]);
            Assert.Equal(new byte[] { 0x0A, 0xFF }, rx.Items[0]);
            Assert.Equal(2, rx.Items.Length);
            // The appender is detached so that later tests logging into the same repository do not
            // reach it.
            logger.RemoveAppender(memory);
        }

        /// <summary>
        /// Exposes the protected AdaptProtected so a test can give an existing adapter a new inner
        /// stream; both chunk sizes are 0.
        /// </summary>
        private class ReadaptingAdapter : BufferedByteStreamAdapter
        {
            public ReadaptingAdapter(IMessageStream<byte[]> inner) : base(inner, 0, 0) { }
            public void Adapt(IMessageStream<byte[]> inner) { AdaptProtected(inner); }
        }

        [Fact]
        public void StreamAdapter_DetachRecursesThroughNestedAdapters_DisposeTearsDownChainOnce()
        {
            var loop = new StreamLoopback<byte[]>();
            // Two nested adapters sit over one loopback. Detach(true) on the outer adapter also
            // detaches the inner one, leaving both InnerStream values null.
            var inner = new BufferedByteStreamAdapter(loop.Left, 0, 0);
            var outer = new QueuedStreamAdapter<byte[]>(inner);
            outer.Detach(true);
            Assert.Null(outer.InnerStream);
            Assert.Null(inner.InnerStream);
            outer.Dispose();
            var router = new StreamRouter<byte[]>();
            router.AddStream("l", new StreamLoopback<byte[]>().Left);
            // A synchronizer's Detach(true) on a router removes every stream mapped in it.
            new MessageSynchronizer<byte[]>(router).Detach(true);
            Assert.Equal(0, router.StreamCount);

            var loop2 = new StreamLoopback<byte[]>();
            var middle = new BufferedByteStreamAdapter(loop2.Left, 0, 0);
            // top adapts middle, which adapts loop2.Left. Disposing top disposes middle before
            // top's Disposed event, and also disposes loop2.Left. A second Dispose raises no
            // further event.
            var top = new BufferedByteStreamAdapter(middle, 0, 0);
            int disposedEvents = 0;
            top.Disposed += (s, e) => { Assert.True(middle.IsDisposed); disposedEvents++; };
            top.Dispose();
            top.Dispose();
            Assert.Equal(1, disposedEvents);
            Assert.True(loop2.Left.IsDisposed);
            // Open on a disposed adapter returns false rather than throwing.
            Assert.False(top.Open());

            // A new inner stream only unhooks the adapter from the old one, which others still use.
            var loop3 = new StreamLoopback<byte[]>();
            var shared = new BufferedByteStreamAdapter(loop3.Left, 0, 0);
            new ReadaptingAdapter(shared).Adapt(new StreamLoopback<byte[]>().Left);
            Assert.Same(loop3.Left, shared.InnerStream);
        }
    }
}
