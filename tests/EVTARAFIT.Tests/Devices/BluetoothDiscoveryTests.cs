/*
 * Tests Bluetooth discovery that is driven by a device list file named in an environment variable,
 * with a local TCP listener as the port a device connects to. The first test checks that only
 * paired devices of the requested class are reported, and that the one in range becomes a
 * connected stream carrying bytes to the listener. It also checks that clearing the setting and
 * disposing the stream removes it, and that discovery with no list reports nothing. The second
 * test pauses discovery's private work queue by reflection to force a poll's arrival to be queued
 * ahead of a PairAndConnect call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using Xunit;

namespace EVTARAFIT.Tests.Devices
{
    /// <summary>Shares the collection of the other tests that set INTHEHAND_DEVICES_FILE.</summary>
    [Collection("InTheHand stand-in")]
    public class BluetoothDiscoveryTests
    {
        private const string Setting = "INTHEHAND_DEVICES_FILE";
        // A class of device no other test uses: the discovery below keeps polling after its test.
        private const int ClassOfDevice = 0x3E0104;

        [Fact]
        public void BluetoothDiscovery_PairedDeviceInRange_BecomesConnectedStream_NoneWithoutRadio()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            // A unique temp file for each run, deleted in finally, so runs never share a device
            // list.
            string file = Path.Combine(Path.GetTempPath(), "btd-" + Guid.NewGuid().ToString("N") + ".txt");
            // Each line gives address, name, class of device, port and an optional paired flag;
            // only the first line is both paired and of the requested class.
            File.WriteAllLines(file, new[]
            {
                "00AA11BB22CC,Meter," + ClassOfDevice + "," + ((IPEndPoint)peer.LocalEndpoint).Port + ",paired",
                "00AA11BB22DD,Unpaired," + ClassOfDevice + "," + ((IPEndPoint)peer.LocalEndpoint).Port,
                "00AA11BB22EE,OtherClass,7936," + ((IPEndPoint)peer.LocalEndpoint).Port + ",paired"
            });
            Environment.SetEnvironmentVariable(Setting, file);
            TcpClient far = null;
            try
            {
                // Filtering on ClassOfDevice is why the third line, paired but of another class,
                // is not reported.
                var disco = new BluetoothDiscovery(new[] { ClassOfDevice });
                var arrived = new BlockingCollection<IMessageStream<byte[]>>();
                var removed = new BlockingCollection<IMessageStream<byte[]>>();
                ((IDiscovery<IMessageStream<byte[]>>)disco).ItemArrived += (s, st) => arrived.Add(st);
                ((IDiscovery<IMessageStream<byte[]>>)disco).ItemRemoved += (s, st) => removed.Add(st);

                Assert.Equal(new[] { "Meter" }, disco.GetAllPairedDevices().Select(d => d.DeviceName));

                IMessageStream<byte[]> item;
                // Arrival comes from discovery's background polling, so the test waits up to 10 s
                // for it.
                Assert.True(arrived.TryTake(out item, 10000));
                var stream = Assert.IsType<BluetoothStream>(item);
                Assert.True(stream.IsConnected);
                Assert.Equal("00AA11BB22CC", stream.ConnectionString);
                Assert.Same(stream, disco.GetAvailableItems().Single());
                Assert.Equal("Meter", disco.GetAvailablePairedDevices().Single().DeviceName);

                // The stream's connection to the listed port is waiting in the listener's backlog
                // and is accepted here.
                far = peer.AcceptTcpClient();
                far.ReceiveTimeout = 5000;
                Assert.True(stream.Open());
                stream.Send(Encoding.ASCII.GetBytes("HELLO"));
                var buffer = new byte[5];
                int read = 0;
                // TCP may deliver the five bytes over several reads, so reading loops until all
                // five are in; a read of 0 would mean the connection closed early.
                while (read < 5)
                {
                    int n = far.GetStream().Read(buffer, read, 5 - read);
                    Assert.True(n > 0);
                    read += n;
                }
                Assert.Equal("HELLO", Encoding.ASCII.GetString(buffer));

                // The setting is cleared before the dispose so that the next poll cannot find the
                // device again; Assert.Empty(arrived) checks that no new arrival followed the
                // removal.
                Environment.SetEnvironmentVariable(Setting, null);
                stream.Dispose();
                Assert.True(removed.TryTake(out item, 10000));
                Assert.Same(stream, item);
                Assert.Empty(disco.GetAvailableItems());
                Assert.Empty(arrived);

                // Built while the setting is unset, so it has no device list and reports no items
                // or devices.
                var noRadio = new BluetoothDiscovery();
                Assert.Empty(noRadio.GetAvailableItems());
                Assert.Empty(noRadio.GetAllPairedDevices());
                Assert.Empty(noRadio.GetAvailableUnpairedDevices());
            }
            finally
            {
                // The setting is process-wide, so it is cleared on every path before other tests
                // in the collection run.
                Environment.SetEnvironmentVariable(Setting, null);
                if (far != null) { far.Close(); }
                peer.Stop();
                File.Delete(file);
            }
        }

        /// <summary>
        /// A poll whose discovery call throws (a device list the radio can't read) keeps polling; an arrival
        /// the poll queued for an address still tells a PairAndConnect queued behind it that it is connected.
        /// </summary>
        [Fact]
        public void BluetoothDiscovery_PollAfterThrowingTick_AndPairAndConnectBehindPollArrival_Connect()
        {
            // A class of device different from the first test's, whose discovery keeps polling and
            // so cannot pick this device up.
            const int cod = 0x3E0108;
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            string file = Path.Combine(Path.GetTempPath(), "btd-" + Guid.NewGuid().ToString("N") + ".txt");
            // Starts with a line that cannot be parsed, so the first polls fail.
            File.WriteAllText(file, "unreadable\n");
            Environment.SetEnvironmentVariable(Setting, file);
            try
            {
                var disco = new BluetoothDiscovery(new[] { cod });
                // The queue is paused so that PairAndConnect's arrival waits behind the one the poll queues.
                object queue = typeof(BluetoothDiscovery).GetField("_threadProcQueue",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(disco);
                Func<int> count = () => (int)queue.GetType().GetProperty("Count").GetValue(queue);
                // Leaves time for polls to run against the unreadable list before the queue is
                // paused.
                System.Threading.Thread.Sleep(2500);
                queue.GetType().GetMethod("Pause").Invoke(queue, null);
                // A later poll reads this list, finds the device and queues its arrival, which the
                // paused queue holds, so Count reaches 1.
                File.WriteAllText(file, "00AA11BB22F1,Meter," + cod + "," + ((IPEndPoint)peer.LocalEndpoint).Port + ",paired");
                Assert.True(Poll.Until(() => count() == 1));

                // PairAndConnect runs on another task because it does not finish while the queue
                // is paused; its own item lands behind the poll's arrival, making Count 2.
                var pair = System.Threading.Tasks.Task.Run(() => disco.PairAndConnect(disco.GetAllPairedDevices().Single()));
                Assert.True(Poll.Until(() => count() == 2));
                // On resume, the poll's arrival runs first and PairAndConnect's item runs second,
                // and PairAndConnect must still return true.
                queue.GetType().GetMethod("Resume").Invoke(queue, null);
                Assert.True(pair.Wait(10000));
                Assert.True(pair.Result);
                // Disposes the one connected stream so no connection outlives the test.
                disco.GetAvailableItems().Single().Dispose();
            }
            finally
            {
                Environment.SetEnvironmentVariable(Setting, null);
                peer.Stop();
                File.Delete(file);
            }
        }
    }
}
