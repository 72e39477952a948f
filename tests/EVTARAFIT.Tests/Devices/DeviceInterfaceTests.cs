/*
 * Tests the device interface stack end to end over a byte StreamLoopback. Test converters turn
 * interface messages into ASCII lines and back, test adapters move bytes between the device
 * streams and DeviceMessage objects, and a fake device on the right end answers those lines. A
 * Meter host on DefaultDeviceInterface checks property get and set, a command, a function with a
 * result and an unsolicited event, then timeouts, unchanged values, error replies and disconnect.
 * Other tests use reflection to check that Dispose stops the output worker, and cover
 * reconnecting, the output queue's wait timeout and the router's input registration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Devices;
using Xunit;

#pragma warning disable 612, 618

namespace EVTARAFIT.Tests.Devices
{
    public class DeviceInterfaceTests
    {
        /// <summary>Device messages are ASCII lines "Name" or "Name=int"; the error flag is "Name!".</summary>
        private class TextConverter : IMessageConverter
        {
            public DeviceMessage Convert(InterfaceMessage msg)
            {
                // A message with no data becomes just its type, as "Level"; with data it becomes
                // "Level=8".
                string text = msg.MessageType + (msg.Data == null ? "" : "=" + msg.Data);
                return new DeviceMessage(msg.MessageType, Encoding.ASCII.GetBytes(text));
            }

            public InterfaceMessage Convert(DeviceMessage msg)
            {
                // Parsing "Level!=5" gives the parts "Level!" and "5", so the error flag is true,
                // the value is 5 and the type is trimmed to "Level". Text with no '=' gives a null
                // value.
                string[] parts = Encoding.ASCII.GetString(msg.Data).Split('=');
                bool error = parts[0].EndsWith("!");
                object value = parts.Length > 1 ? (object)int.Parse(parts[1]) : null;
                return new InterfaceMessage(parts[0].TrimEnd('!'), value, error);
            }
        }

        private class InputAdapter : IInputStreamAdapter
        {
            public event EventHandler<DeviceMessageEventArgs> DeviceMessageReceived;

            public void Adapt(IDeviceInputStream inStream)
            {
                // Each chunk read becomes one DeviceMessage typed "line", so every loopback send
                // must carry one whole line. The handler is copied first so that a concurrent
                // unsubscribe cannot leave it null between the check and the call.
                inStream.DataRead += (s, e) =>
                {
                    var handler = DeviceMessageReceived;
                    if (handler != null)
                    {
                        handler(this, new DeviceMessageEventArgs(new DeviceMessage("line", e.Bytes)));
                    }
                };
            }
        }

        private class OutputAdapter : IOutputStreamAdapter
        {
            private IDeviceOutputStream _out;

            public void Adapt(IDeviceOutputStream outStream)
            {
                // Adapt has to be called before SendDeviceMessage, which writes each message's
                // bytes to this stream in a single write.
                _out = outStream;
            }

            public void SendDeviceMessage(DeviceMessage msg)
            {
                _out.Write(msg.Data, 0, msg.Data.Length);
            }
        }

        private class Meter : DeviceHostBase
        {
            private DeviceProperty<int> _level;
            private DeviceCommand _reset;
            private DeviceFunction<int, int> _square;
            private DeviceEvent<int> _alarm;

            public Meter(IDeviceInterface deviceInterface)
                : base(deviceInterface)
            {
                // PropertyChanged reports the name "Level", and lines on the wire start with
                // "Level".
                _level = new DeviceProperty<int>("Level", "Level", deviceInterface);
                _reset = new DeviceCommand("Reset", deviceInterface);
                _square = new DeviceFunction<int, int>("Square", deviceInterface);
                // Built without the interface; the round-trip test shows it raised by incoming
                // "Alarm=n" lines.
                _alarm = new DeviceEvent<int>("Alarm");
                RegisterAllMembers(typeof(Meter));
            }

            public DeviceProperty<int> Level { get { return _level; } }
            public DeviceCommand Reset { get { return _reset; } }
            public DeviceFunction<int, int> Square { get { return _square; } }
            public DeviceEvent<int> Alarm { get { return _alarm; } }
        }

        /// <summary>The far end of the loopback: answers Level, Level=n and Square=n, takes Reset silently.</summary>
        private class FakeDevice
        {
            /// <summary>
            /// Every line the device received, in order, so tests can check exactly what was sent.
            /// </summary>
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public int Level = 3;
            /// <summary>
            /// When set, requests are still recorded and applied, but no reply goes back.
            /// </summary>
            public bool Silent;

            public FakeDevice(StreamLoopback<byte[]> loop)
            {
                loop.Right.MessageReceived += (s, bytes) =>
                {
                    string text = Encoding.ASCII.GetString(bytes);
                    Received.Add(text);
                    string[] parts = text.Split('=');
                    string reply = null;
                    if (parts[0] == "Level")
                    {
                        // A set such as "Level=8" stores 8 first, so the reply echoes the new
                        // value; a bare "Level" replies with the current one.
                        if (parts.Length > 1) { Level = int.Parse(parts[1]); }
                        reply = "Level=" + Level;
                    }
                    else if (parts[0] == "Square")
                    {
                        // "Square=7" is answered with "Square=49".
                        reply = "Square=" + int.Parse(parts[1]) * int.Parse(parts[1]);
                    }
                    else if (parts[0] == "Reset")
                    {
                        // Reset gets no reply, so its test polls Level to see it took effect.
                        Level = 0;
                    }
                    if (reply != null && !Silent)
                    {
                        loop.Right.Send(Encoding.ASCII.GetBytes(reply));
                    }
                };
            }
        }

        [Fact]
        public void DeviceInterface_OverStreamLoopback_PropertyCommandFunctionEvent_RoundTrips()
        {
            var loop = new StreamLoopback<byte[]>();
            var device = new FakeDevice(loop);
            var stream = new MessageStreamAdapter(loop.Left);
            var di = new DefaultDeviceInterface(stream, new InputAdapter(), new OutputAdapter(), new TextConverter());
            try
            {
                // Connected straight after construction, with no Connect call.
                Assert.True(di.IsConnected);
                var meter = new Meter(di);
                var changes = new List<string>();
                meter.PropertyChanged += (s, e) => changes.Add(e.PropertyName + ":" + ((PropertyChangedEventArgs<int>)e).NewValue);

                int value;
                // Sends "Level" and gets back the initial 3; here the timeout comes before the out
                // value.
                Assert.True(meter.Level.GetValue(5000, out value));
                Assert.Equal(3, value);
                Assert.True(meter.Level.SetValue(5000, 8));
                Assert.Equal(8, meter.Level.Value);
                Assert.Equal(8, device.Level);

                // Execute does not wait for an answer, hence the poll that follows.
                meter.Reset.Execute();
                Assert.True(Poll.Until(() => device.Level == 0));

                int square;
                // Sends "Square=7" and waits up to 5000 ms; the 49 is also kept as
                // LastReturnedValue.
                Assert.True(meter.Square.ExecuteAndWait(5000, out square, 7));
                Assert.Equal(49, square);
                Assert.Equal(49, meter.Square.LastReturnedValue);

                var alarms = new BlockingCollection<int>();
                meter.Alarm.MessageReceived += alarms.Add;
                // A line pushed by the device with no request behind it still reaches the event's
                // handlers.
                loop.Right.Send(Encoding.ASCII.GetBytes("Alarm=2"));
                int alarm;
                Assert.True(alarms.TryTake(out alarm, 5000));
                Assert.Equal(2, alarm);

                // Only lines sent to the device are recorded here, so the Alarm line is not among
                // them.
                Assert.Equal(new[] { "Level", "Level=8", "Reset", "Square=7" }, device.Received.ToArray());
                // Only the read of 3 and the set to 8 changed the value.
                Assert.Equal(new[] { "Level:3", "Level:8" }, changes);
            }
            finally
            {
                di.Dispose();
            }
        }

        [Fact]
        public void DeviceInterface_NoReplyTimesOut_SameValueNotReported_ErrorFlagged_DisconnectClosesAndRefuses()
        {
            var loop = new StreamLoopback<byte[]>();
            var device = new FakeDevice(loop);
            var stream = new MessageStreamAdapter(loop.Left);
            var di = new DefaultDeviceInterface(stream, new InputAdapter(), new OutputAdapter(), new TextConverter());
            bool closed = false;
            stream.Closed += (s, e) => closed = true;
            try
            {
                var meter = new Meter(di);
                int changes = 0;
                meter.PropertyChanged += (s, e) => changes++;

                // With no reply the 200 ms get fails, so the value stays uninitialized at its
                // default of 0.
                device.Silent = true;
                int value;
                Assert.False(meter.Level.GetValue(200, out value));
                Assert.False(meter.Level.ValueInitialized);
                Assert.Equal(0, meter.Level.Value);

                device.Silent = false;
                Assert.True(meter.Level.SetValue(5000, 5));
                // Setting the same 5 again still succeeds but raises no second change; the one
                // change counted came from the first set.
                Assert.True(meter.Level.SetValue(5000, 5));
                Assert.Equal(1, changes);

                // An error reply still completes the round trip, flagged.
                loop.Right.Send(Encoding.ASCII.GetBytes("Level!=5"));
                // The error line is pushed from the device side and handled on delivery, so the
                // test polls until ReturnedError is set.
                Assert.True(Poll.Until(() => meter.Level.ReturnedError));

                // Disconnect raises the stream's Closed event, and afterwards SendInterfaceMessage
                // returns false and a get fails.
                di.Disconnect();
                Assert.True(closed);
                Assert.False(di.IsConnected);
                Assert.False(di.SendInterfaceMessage(new InterfaceMessage("Level")));
                Assert.False(meter.Level.GetValue(5000, out value));
            }
            finally
            {
                di.Dispose();
            }
        }

        [Fact]
        public void DeviceInterface_Dispose_TerminatesTheOutputQueueWorker()
        {
            var loop = new StreamLoopback<byte[]>();
            var di = new DefaultDeviceInterface(new MessageStreamAdapter(loop.Left), new InputAdapter(), new OutputAdapter(), new TextConverter());
            // The worker is private, so it is reached by reflection through the fields
            // _outMsgQueue and _queue; renaming either field breaks this test.
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            object outQueue = typeof(DefaultDeviceInterface).GetField("_outMsgQueue", flags).GetValue(di);
            var worker = (EVTARA.FIT.DotNetCommons.Threading.ThreadProcQueue<DeviceMessage>)typeof(OutputMessageQueue).GetField("_queue", flags).GetValue(outQueue);

            di.Dispose();

            // After Dispose the worker must be in the Terminated state, not paused or running.
            Assert.Equal(EVTARA.FIT.DotNetCommons.Threading.PauseableThreadState.Terminated, worker.State);
        }

        [Fact]
        public void DeviceInterface_ReconnectToDeviceNotYetAvailable_SendsAfterConnect()
        {
            var loop = new StreamLoopback<byte[]>();
            var di = new DefaultDeviceInterface(new MessageStreamAdapter(loop.Left), new InputAdapter(), new OutputAdapter(), new TextConverter());
            var device = new EVTARA.FIT.Communication.Streams.StreamController<byte[]>();
            bool available = false;
            var sent = new BlockingCollection<byte[]>();
            // Open throws until available is set, like a device that has not come up yet.
            device.OpenCalled += (s, e) => { if (!available) { throw new System.IO.IOException("not yet available"); } };
            device.MessageSent += (s, bytes) => sent.Add(bytes);
            try
            {
                // The open failure surfaces from Reconnect as the same IOException. The new stream
                // is still kept, since the later Connect sends through it.
                Assert.Throws<System.IO.IOException>(() => di.Reconnect(new MessageStreamAdapter(device)));
                available = true;
                di.Connect();
                // After Connect succeeds the message reaches the new stream, whose MessageSent
                // gives back the bytes of "Level".
                Assert.True(di.SendInterfaceMessage(new InterfaceMessage("Level")));
                byte[] bytes;
                Assert.True(sent.TryTake(out bytes, 5000));
                Assert.Equal("Level", Encoding.ASCII.GetString(bytes));
            }
            finally
            {
                di.Dispose();
            }
        }

        [Fact]
        public void OutputMessageQueue_UnansweredSyncMessage_TimesOutAndSendsTheNext()
        {
            var loop = new StreamLoopback<byte[]>();
            var sent = new BlockingCollection<string>();
            loop.Right.MessageReceived += (s, bytes) => sent.Add(Encoding.ASCII.GetString(bytes));
            var queue = new OutputMessageQueue(new MessageStreamAdapter(loop.Left));
            int timedOut = 0;
            queue.SyncWaitTimedOut += (s, e) => timedOut++;
            // "A" is sent first and then waited on for 200 ms, because it carries a wait handle
            // that nothing signals; "B" goes out only after that wait runs out.
            queue.SyncWaitTimeOut = 200;
            try
            {
                var unanswered = new DeviceMessage("a", Encoding.ASCII.GetBytes("A"));
                unanswered.WaitHandle = new System.Threading.ManualResetEvent(false);
                queue.SendDeviceMessage(unanswered);
                queue.SendDeviceMessage(new DeviceMessage("b", Encoding.ASCII.GetBytes("B")));
                string text;
                Assert.True(sent.TryTake(out text, 5000));
                // The second line taken is "B", sent after the wait for "A" gave up; that timeout
                // raised SyncWaitTimedOut exactly once.
                Assert.True(sent.TryTake(out text, 5000));
                Assert.Equal("B", text);
                Assert.Equal(1, timedOut);
            }
            finally
            {
                queue.Dispose();
            }
        }

        private class Router : DeviceIOStreamRouter
        {
            /// <summary>
            /// Registers one stream under a name, since AddStream is only reachable from a
            /// subclass.
            /// </summary>
            public Router(string name, IDeviceIOStream stream)
            {
                AddStream(name, stream);
            }
        }

        [Fact]
        public void DeviceIOStreamRouter_InputAddedTwice_RaisesEachReadOnce_RemovedOnce_RaisesNone()
        {
            var loop = new StreamLoopback<byte[]>();
            var router = new Router("a", new MessageStreamAdapter(loop.Left));
            int reads = 0;
            router.DataRead += (s, e) => reads++;
            // Adding the same input twice must not subscribe twice, so one send raises DataRead
            // once.
            router.AddInput("a");
            router.AddInput("a");
            loop.Right.Send(new byte[] { 1 });
            Assert.Equal(1, reads);
            // One RemoveInput stops reads from "a" even though it was added twice.
            router.RemoveInput("a");
            loop.Right.Send(new byte[] { 2 });
            Assert.Equal(1, reads);
        }
    }
}
