/*
 * Drives three discovery classes over the device list that WmiDevices keeps in its temporary file,
 * and checks HardwareID parsing and COM port name extraction. Each discovery test builds a
 * discovery for three or four IDs and reads what is present at start. It then plugs and unplugs a
 * device through WmiDevices and waits on BlockingCollections filled by the event handlers, so
 * events raised on another thread can be awaited with a timeout. The tests watch separate PID
 * groups (0x0001–0x0003, 0x0011–0x0013, 0x0101–0x0104), so each test's plug and unplug lines match
 * only its own IDs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using EVTARA.FIT.Devices;
using Xunit;

namespace EVTARAFIT.Tests.Devices
{
    /// <summary>Discovery over the System.Management stand-in; one class, so the device file changes one test at a time.</summary>
    public class HardwareDiscoveryTests
    {
        /// <summary>
        /// Milliseconds each TryTake waits for an event before the assertion fails.
        /// </summary>
        private const int Wait = 10000;

        [Fact]
        public void HardwareDiscovery2_PresentAtStart_OneArrivesOneLeaves_HardwareIdParseAndToString()
        {
            // Touching WmiDevices runs its static constructor, which writes the device file and
            // sets the environment variable before the discovery below is created.
            WmiDevices.Ready();
            var present = new HardwareID(0x1234, 0x0001);
            var arriving = new HardwareID(0x1234, 0x0002);
            var leaving = new HardwareID(0x1234, 0x0003);
            var arrived = new BlockingCollection<HardwareDiscoveryInfo>();
            var removed = new BlockingCollection<HardwareDiscoveryInfo>();

            // The arriving ID is not in the file yet, so only present and leaving are expected at
            // start. The file also holds the other tests' devices, which the ID filter has to
            // drop.
            using (var disco = new HardwareDiscovery2(new[] { present, arriving, leaving }))
            {
                disco.ItemArrived += (s, i) => arrived.Add(i);
                disco.ItemRemoved += (s, i) => removed.Add(i);

                var atStart = disco.GetAvailableItems().ToList();
                Assert.Equal(new[] { present, leaving }, atStart.Select(i => i.HardwareID).OrderBy(h => h.PID));
                Assert.Equal("Present Device", atStart.Single(i => i.HardwareID == present).Name);
                // UniqueID is expected as the ID's ToString, followed by a space and the device
                // name.
                Assert.Equal("VID_1234&PID_0001 Present Device", atStart.Single(i => i.HardwareID == present).UniqueID);

                // Plug rewrites the whole file with the extra line. The discovery has to notice
                // the change itself and raise ItemArrived, which is taken here within Wait.
                WmiDevices.Plug(@"USB\VID_1234&PID_0002\5&1A2B3C4D&0&2|Arriving Device");
                HardwareDiscoveryInfo item;
                Assert.True(arrived.TryTake(out item, Wait));
                Assert.Equal(arriving, item.HardwareID);
                Assert.Equal("Arriving Device", item.Name);

                WmiDevices.Unplug(@"USB\VID_1234&PID_0003");
                Assert.True(removed.TryTake(out item, Wait));
                Assert.Equal(leaving, item.HardwareID);

                // The available list reflects both changes, and the empty collections show that no
                // extra or repeated event had been raised by this point.
                Assert.Equal(new[] { present, arriving }, disco.GetAvailableItems().Select(i => i.HardwareID).OrderBy(h => h.PID));
                Assert.Empty(arrived);
                Assert.Empty(removed);
            }

            HardwareID id;
            // A device ID with an interface part parses into VID, PID and the MI_00 suffix.
            // Lower-case text parses too, and ToString writes four upper-case hex digits each, as
            // in VID_ABCD&PID_00EF. Parsing that output again gives an equal ID.
            Assert.True(HardwareID.TryParse(@"USB\VID_0403&PID_6001&MI_00\6&2A8F&0&0000", out id));
            Assert.Equal(new HardwareID(0x0403, 0x6001, "MI_00"), id);
            Assert.Equal("VID_0403&PID_6001&MI_00", id.ToString());
            Assert.True(HardwareID.TryParse(@"usb\vid_abcd&pid_00ef\1", out id));
            Assert.Equal("VID_ABCD&PID_00EF", id.ToString());
            HardwareID back;
            Assert.True(HardwareID.TryParse(id.ToString(), out back));
            Assert.Equal(id, back);
        }

        [Fact]
        public void HardwareDiscovery_FilteredQuery_ArrivalAndRemovalEvents_CarryWmiObject()
        {
            WmiDevices.Ready();
            var present = new HardwareID(0x1234, 0x0011);
            var arriving = new HardwareID(0x1234, 0x0012);
            var leaving = new HardwareID(0x1234, 0x0013);
            var arrived = new BlockingCollection<HardwareDiscoveryEventArgs>();
            var removed = new BlockingCollection<HardwareDiscoveryEventArgs>();

            var disco = new HardwareDiscovery(new[] { present, arriving, leaving });
            disco.DeviceArrived += (s, e) => arrived.Add(e);
            disco.DeviceRemoved += (s, e) => removed.Add(e);
            // Handlers are attached before InitializeNotification, so any event raised once
            // watching starts already reaches the collections. Dispose sits in finally, so it runs
            // even when an assertion throws.
            disco.InitializeNotification();
            try
            {
                var atStart = disco.GetAvailableDevices().ToList();
                Assert.Equal(new[] { present, leaving }, atStart.Select(i => i.HardwareID).OrderBy(h => h.PID));
                // atStart[0] is taken to be the 0x0011 device, so this line depends on the order
                // GetAvailableDevices returns. WMIObject exposes the device's Name through its
                // indexer.
                Assert.Equal("Old Present", atStart[0].WMIObject["Name"]);

                WmiDevices.Plug(@"USB\VID_1234&PID_0012\5&1A2B3C4D&0&6|Old Arriving");
                HardwareDiscoveryEventArgs e1;
                Assert.True(arrived.TryTake(out e1, Wait));
                Assert.Equal(arriving, e1.HardwareID);
                Assert.Equal(DiscoveryEventType.ItemArrived, e1.EventType);
                Assert.Equal("Old Arriving", e1.WMIObject["Name"]);

                WmiDevices.Unplug(@"USB\VID_1234&PID_0013");
                Assert.True(removed.TryTake(out e1, Wait));
                Assert.Equal(leaving, e1.HardwareID);
                Assert.Equal(DiscoveryEventType.ItemRemoved, e1.EventType);
            }
            finally
            {
                disco.Dispose();
            }
        }

        [Fact]
        public void USBCOMPortDiscovery_PortNamesFromPnPNames_ArrivalAndRemovalByPort()
        {
            WmiDevices.Ready();
            var present = new HardwareID(0x1234, 0x0101);
            var arriving = new HardwareID(0x1234, 0x0102);
            var leaving = new HardwareID(0x1234, 0x0103);
            // noPort is in the file, but its name "USB Composite Device" has no COM port in
            // parentheses, so it is not expected among the ports.
            var noPort = new HardwareID(0x1234, 0x0104);
            var arrived = new BlockingCollection<COMPortInfo>();
            var removed = new BlockingCollection<COMPortInfo>();

            using (var disco = new USBCOMPortDiscovery(new[] { present, arriving, leaving, noPort }))
            {
                disco.ItemArrived += (s, i) => arrived.Add(i);
                disco.ItemRemoved += (s, i) => removed.Add(i);

                var ports = disco.GetAvailableItems().OrderBy(p => p.PortName).ToList();
                Assert.Equal(new[] { "COM4", "COM6" }, ports.Select(p => p.PortName));
                Assert.Equal(new[] { present, leaving }, ports.Select(p => p.HardwareID));

                // The port name comes from the parentheses at the end of the device name, which
                // gives COM12 here.
                WmiDevices.Plug(@"USB\VID_1234&PID_0102\6&11&0&2|Prolific USB-to-Serial Comm Port (COM12)");
                COMPortInfo port;
                Assert.True(arrived.TryTake(out port, Wait));
                Assert.Equal("COM12", port.PortName);
                Assert.Equal(arriving, port.HardwareID);

                WmiDevices.Unplug(@"USB\VID_1234&PID_0103");
                // Removal is reported with the port name the device had, COM6, even though its
                // line is already gone from the file.
                Assert.True(removed.TryTake(out port, Wait));
                Assert.Equal("COM6", port.PortName);

                // Ordering is by text, so "COM12" comes before "COM4" because '1' sorts before
                // '4'.
                Assert.Equal(new[] { "COM12", "COM4" }, disco.GetAvailableItems().Select(p => p.PortName).OrderBy(n => n));
            }
        }

        [Fact]
        public void HardwareIdAndPortNameParsing_RejectsTextWithoutIds()
        {
            HardwareID id;
            // An ID without VID and PID fails to parse and leaves id as HardwareID.None.
            Assert.False(HardwareID.TryParse(@"ROOT\LEGACY_BEEP\0000", out id));
            Assert.Equal(HardwareID.None, id);
            // Letters pass the pattern but are no hex number.
            Assert.False(HardwareID.TryParse(@"USB\VID_12G4&PID_0001\1", out id));
            // The interface part makes a different ID.
            Assert.NotEqual(new HardwareID(0x0403, 0x6001), new HardwareID(0x0403, 0x6001, "MI_00"));

            Assert.Null(USBCOMPortDiscovery.GetCOMPortName("USB Composite Device"));
            Assert.Null(USBCOMPortDiscovery.GetCOMPortName(null));
        }
    }
}
