/*
 * Checks the discovery layer. DiscoveryHelper sources track items under a key, a
 * DiscoveryAggregator merges several sources and re-raises their arrivals and removals, and a
 * DiscoveryFilter passes on only the items matching a predicate. The second test feeds
 * WifiAccessPointDiscovery from a networks file named by an environment variable. It checks the
 * initial list, then the changes reported after a scan of the rewritten file.
 */
using System;
using System.IO;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Wifi;
using Xunit;

namespace EVTARAFIT.Tests.Communication
{
    public class DiscoveryTests
    {
        [Fact]
        public void DiscoveryHelper_DiscoveryAggregator_DiscoveryFilter_TrackItemsAndPassEvents()
        {
            // The selector gives each helper's identity key. usb keys on ToUpperInvariant, so
            // "X-METER" duplicates "x-meter" and AddItem returns false.
            var usb = new DiscoveryHelper<string, string>(s => s.ToUpperInvariant());
            var bt = new DiscoveryHelper<string, string>(s => s);
            Assert.True(usb.AddItem("x-meter"));
            Assert.False(usb.AddItem("X-METER"));

            var all = new DiscoveryAggregator<string>();
            var arrived = new Inbox<string>();
            var removed = new Inbox<string>();
            all.ItemArrived += arrived.Add;
            all.ItemRemoved += removed.Add;
            all.AddDiscovery(usb);
            // Adding usb twice does not double its events: arrived lists each item once.
            all.AddDiscovery(usb);
            all.AddDiscovery(bt);
            var filter = new DiscoveryFilter<string>(all, s => s.StartsWith("x-"));
            var fArrived = new Inbox<string>();
            var fRemoved = new Inbox<string>();
            filter.ItemArrived += fArrived.Add;
            filter.ItemRemoved += fRemoved.Add;

            bt.AddItem("x-probe");
            bt.AddItem("scope");
            Assert.True(usb.RemoveItem("x-meter"));
            Assert.False(usb.RemoveItem("x-meter"));
            Assert.Equal(new[] { "x-meter", "x-probe", "scope" }, arrived.Items);
            Assert.Equal(new[] { "x-meter" }, removed.Items);
            Assert.Equal(new[] { "x-probe" }, fArrived.Items);
            Assert.Equal(new[] { "x-meter" }, fRemoved.Items);
            Assert.Equal(new[] { "x-probe", "scope" }, all.GetAvailableItems());
            Assert.Equal(new[] { "x-probe" }, filter.GetAvailableItems());

            // Removing a source reports all of its current items as removed. The filter forwards
            // only the matching one, "x-probe".
            all.RemoveDiscovery(bt);
            Assert.Equal(new[] { "x-meter", "x-probe", "scope" }, removed.Items);
            Assert.Equal(new[] { "x-meter", "x-probe" }, fRemoved.Items);

            // Disposing the filter detaches it from the aggregator and empties its list, so
            // "x-late" reaches the aggregator but not fArrived.
            using (filter) { }
            usb.AddItem("x-late");
            Assert.Single(fArrived.Items);
            Assert.Empty(filter.GetAvailableItems());
            Assert.Equal(new[] { "x-late" }, all.GetAvailableItems());
        }

        [Fact]
        public void WifiAccessPointDiscovery_OnNativeWifiStandIn_ListsStrongestPerSsid_ReportsChangesAfterScan()
        {
            string file = Path.Combine(Path.GetTempPath(), "wifi-" + Guid.NewGuid().ToString("N") + ".txt");
            // Each line is an SSID and a signal strength. Home appears twice, and the list keeps
            // only its stronger entry, 80.
            File.WriteAllLines(file, new[] { "Home,60", "Cafe,40", "Home,80" });
            Environment.SetEnvironmentVariable("NATIVEWIFI_NETWORKS_FILE", file);
            var disco = new WifiAccessPointDiscovery();
            // The variable is cleared right after construction, yet the later scan reads the
            // rewritten file, so the discovery keeps the path it read at construction.
            Environment.SetEnvironmentVariable("NATIVEWIFI_NETWORKS_FILE", null);
            try
            {
                Assert.Equal(new[] { "Home:80", "Cafe:40" }, disco.GetAvailableItems().Select(n => n.SSID + ":" + n.SignalStrength));
                var arrived = new Inbox<WifiAccessPoint>();
                var removed = new Inbox<WifiAccessPoint>();
                disco.ItemArrived += arrived.Add;
                disco.ItemRemoved += removed.Add;

                // After the rewrite, a scan reports Office as arrived and Cafe as removed. Home,
                // whose strength dropped from 80 to 70, raises neither event.
                File.WriteAllLines(file, new[] { "Home,70", "Office,55" });
                disco.Start();
                Assert.True(Wait.Until(() => arrived.Items.Length == 1 && removed.Items.Length == 1));
                Assert.Equal("Office", arrived.Items[0].SSID);
                Assert.Equal(55, arrived.Items[0].SignalStrength);
                Assert.Equal("Cafe", removed.Items[0].SSID);
                disco.Stop();
                Assert.False(disco.IsRunning);
            }
            finally
            {
                disco.Dispose();
                File.Delete(file);
            }
        }
    }
}
