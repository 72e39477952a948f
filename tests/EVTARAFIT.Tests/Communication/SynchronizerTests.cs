/*
 * Exercises message synchronizers over an in-memory loopback. Event handlers on the right end act
 * as the remote side, answering or pushing messages, while a synchronizer on the left end sends
 * requests and waits for a matching reply. The tests cover matching by predicate and by header,
 * and timeouts that return a result with TimedOut set. They also cover a receive queue that hands
 * messages out in arrival order and stops collecting once detached, exclusive and shared readers,
 * and an abort handle that ends a wait early. The last test has an ObjectHost property read, write
 * and follow pushed values through the same kind of loopback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.ObjectProxies;
using EVTARA.FIT.DotNetCommons;
using Xunit;

namespace EVTARAFIT.Tests.Communication
{
    public class SynchronizerTests
    {
        /// <summary>
        /// Minimal host with one int property; PropertyChanged reports it as "Volume", while "VOL"
        /// is the header that replies and pushes carry on the wire.
        /// </summary>
        private class Meter : ObjectHost
        {
            private readonly InterfaceProperty<int> _volume;

            public Meter(IObjectInterface objectInterface) : base(objectInterface)
            {
                _volume = new InterfaceProperty<int>("Volume", "VOL", Synchronizer);
                RegisterAllMembers(typeof(Meter));
            }

            public IInterfaceProperty<int> Volume { get { return _volume; } }
        }

        [Fact]
        public void MessageSynchronizer_SendAndReceiveWithMatchFunction_TimesOut_ReceivesFromOtherThread()
        {
            var loop = new StreamLoopback<string>();
            // The remote answers only "ping:" messages, echoing what follows the five-character
            // prefix, so "ping:1" draws "pong:1".
            loop.Right.MessageReceived += (s, m) => { if (m.StartsWith("ping:")) { loop.Right.Send("pong:" + m.Substring(5)); } };
            var sync = new MessageSynchronizer<string>(loop.Left);

            var reply = sync.SendAndReceive("ping:1", m => m == "pong:1", 2000);
            Assert.False(reply.TimedOut);
            Assert.Equal("pong:1", reply.Message);
            // The predicate wants "pong:3" but the remote replies "pong:2", so the 100 ms wait
            // ends timed out with a null message.
            var none = sync.SendAndReceive("ping:2", m => m == "pong:3", 100);
            Assert.True(none.TimedOut);
            Assert.Null(none.Message);

            // Receive sends nothing and only waits for a future message. The test cannot tell when
            // the waiter starts listening, so it keeps sending "late" every 20 ms until the task
            // completes.
            var waiting = Task.Run(() => sync.Receive(m => m.StartsWith("late"), 5000));
            var sw = Stopwatch.StartNew();
            while (!waiting.Wait(20) && sw.ElapsedMilliseconds < 5000) { loop.Right.Send("late"); }
            Assert.Equal("late", waiting.Result.Message);
        }

        [Fact]
        public void MessageSynchronizerWithHeader_MatchesReplyByHeader_MessageReceivedQueue_ReceivesInOrder()
        {
            var loop = new StreamLoopback<Message<int, string>>();
            // Every request with a positive header first draws a noise reply with header -1 and
            // then the real reply, which carries the request's header and the payload in upper
            // case.
            loop.Right.MessageReceived += (s, m) => { if (m.Header > 0) { loop.Right.Send(new Message<int, string>(-1, "noise")); loop.Right.Send(new Message<int, string>(m.Header, m.Payload.ToUpper())); } };
            var sync = new MessageSynchronizer<Message<int, string>, int, string>(loop.Left);

            // With no predicate, the reply is matched to the request's own header, 5, so the -1
            // noise is passed over.
            var byHeader = sync.SendAndReceive(new Message<int, string>(5, "abc"), false, 2000);
            Assert.Equal(5, byHeader.Message.Header);
            Assert.Equal("ABC", byHeader.Message.Payload);
            var byHeaderFunc = sync.SendAndReceive(new Message<int, string>(6, "x"), h => h == 6, false, 2000);
            Assert.Equal("X", byHeaderFunc.Message.Payload);
            // Nothing ever arrives with header 9, so this receive times out after 50 ms.
            Assert.True(sync.Receive(9, false, 50).TimedOut);

            var strings = new StreamLoopback<string>();
            // The queue holds every message from the moment it is built, so "a" and "b" sent
            // before any ReceiveNext are still handed out, in order.
            var queue = new MessageReceivedQueue<string>(strings.Left);
            strings.Right.Send("a");
            strings.Right.Send("b");
            Assert.Equal("a", queue.ReceiveNext(1000).Message);
            Assert.Equal("b", queue.ReceiveNext(1000).Message);
            Assert.True(queue.ReceiveNext(50).TimedOut);
            // Once detached the queue no longer collects, so "c" never shows up.
            queue.Detach();
            strings.Right.Send("c");
            Assert.True(queue.ReceiveNext(50).TimedOut);
        }

        [Fact]
        public void MessageSynchronizer_ExclusiveReadersTakeOneMessageEachInArrivalOrder_AbortAndBadTimeout()
        {
            var loop = new StreamLoopback<string>();
            var asked = new Inbox<string>();
            loop.Right.MessageReceived += asked.Add;
            var sync = new MessageSynchronizer<string>(loop.Left);

            // Each reader is queued before its request goes out, so the request marks it as waiting.
            var first = Task.Run(() => sync.SendAndReceive("q1", m => true, true, 5000));
            // The remote only sees "q1" after the first reader is queued, so waiting here keeps
            // the readers queued in this order.
            Assert.True(asked.WaitCount(1));
            var second = Task.Run(() => sync.SendAndReceive("q2", m => true, true, 5000));
            Assert.True(asked.WaitCount(2));
            var shared = Task.Run(() => sync.SendAndReceive("q3", m => true, false, 5000));
            Assert.True(asked.WaitCount(3));

            // One reply goes to the first exclusive reader and is seen by the shared reader too,
            // but the second exclusive reader does not get it and keeps waiting until "r2".
            loop.Right.Send("r1");
            Assert.Equal("r1", first.Result.Message);
            Assert.Equal("r1", shared.Result.Message);
            Assert.False(second.Wait(50));
            loop.Right.Send("r2");
            Assert.Equal("r2", second.Result.Message);

            // A timeout of -2 is rejected with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => sync.ReceiveNext(-2));
            // With the abort handle already signalled, a 5000 ms wait comes back timed out in well
            // under 4000 ms.
            sync.AbortAllWaitHandle = new ManualResetEvent(true);
            var sw = Stopwatch.StartNew();
            Assert.True(sync.ReceiveNext(5000).TimedOut);
            Assert.True(sw.ElapsedMilliseconds < 4000);
        }

        [Fact]
        public void ObjectHost_InterfacePropertyGetSetOverLoopback_RaisesPropertyChanged()
        {
            var loop = new StreamLoopback<InterfaceMessage>();
            int remote = 5;
            // The remote stores any non-null payload as its value and always answers with the
            // current value under the request's header. A get (null payload) therefore reads 5,
            // and a set of 9 reads back 9.
            loop.Right.MessageReceived += (s, m) =>
            {
                if (m.Payload != null) { remote = (int)m.Payload; }
                loop.Right.Send(new InterfaceMessage(m.Header, remote));
            };
            var meter = new Meter(new LoopbackObjectInterface(loop.Left));
            var changes = new List<string>();
            // Records name=new value; the cast shows the args carry the typed NewValue.
            meter.PropertyChanged += (s, e) => changes.Add(e.PropertyName + "=" + ((PropertyChangedEventArgs<int>)e).NewValue);

            // Nothing has been read from the remote yet, so the value is not initialized.
            Assert.False(meter.Volume.ValueInitialized);
            int value;
            Assert.True(meter.Volume.GetValue(out value, 2000));
            Assert.Equal(5, value);
            Assert.True(meter.Volume.SetValue(9, 2000));
            Assert.Equal(9, remote);
            Assert.Equal(9, meter.Volume.Value);

            var oldValues = new List<int>();
            // Added after the get and set, this handler only sees the pushed change, whose old
            // value is 9.
            meter.Volume.PropertyChanged += (s, e) => oldValues.Add(e.OldValue);
            // An unsolicited "VOL" push updates the property, while "OTHER" matches no property
            // and leaves the value at 12; the assertions right after the sends rely on delivery
            // happening on the sending thread.
            loop.Right.Send(new InterfaceMessage("VOL", 12));
            loop.Right.Send(new InterfaceMessage("OTHER", 13));
            Assert.Equal(12, meter.Volume.Value);
            Assert.Equal(new[] { "Volume=5", "Volume=9", "Volume=12" }, changes);
            Assert.Equal(new[] { 9 }, oldValues);

            // After Detach the host ignores pushes, so "VOL"=20 leaves the value at 12.
            meter.Detach();
            loop.Right.Send(new InterfaceMessage("VOL", 20));
            Assert.Equal(12, meter.Volume.Value);
        }
    }
}
