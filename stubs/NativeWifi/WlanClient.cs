// Stand-in for the Managed Wifi API (NativeWifi) WlanClient and its WlanInterface: one Wi-Fi adapter whose scan
// reports the networks listed in the file named by the environment variable NATIVEWIFI_NETWORKS_FILE, one network a
// line as "ssid,signalQuality" (quality 0-100; blank lines and lines starting with '#' are skipped). With the variable
// unset the machine has no adapter. Each Scan reads the file anew on a worker thread and then raises WlanNotification
// with ScanComplete (ScanFail if the file can't be read); GetAvailableNetworkList returns the last scan's networks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace NativeWifi
{
    public class WlanClient : IDisposable
    {
        public const string SettingName = "NATIVEWIFI_NETWORKS_FILE";

        private readonly WlanInterface[] _interfaces;

        public WlanClient()
        {
            string path = Environment.GetEnvironmentVariable(SettingName);
            _interfaces = string.IsNullOrEmpty(path) ? new WlanInterface[0] : new[] { new WlanInterface(path) };
        }

        public WlanInterface[] Interfaces
        {
            get { return _interfaces; }
        }

        public void Dispose()
        {
            foreach (var iface in _interfaces)
            {
                iface.Close();
            }
        }

        public class WlanInterface
        {
            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);

            private readonly string _path;
            private readonly object _lock = new object();
            private Wlan.WlanAvailableNetwork[] _networks;
            private bool _closed;

            internal WlanInterface(string path)
            {
                _path = path;
                try
                {
                    _networks = ReadNetworks();
                }
                catch (IOException)
                {
                    _networks = new Wlan.WlanAvailableNetwork[0];
                }
            }

            public event WlanNotificationEventHandler WlanNotification;

            /// <summary>Starts a scan; its end is told through WlanNotification.</summary>
            public void Scan()
            {
                lock (_lock)
                {
                    if (_closed) { throw new ObjectDisposedException("WlanClient"); }
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    Wlan.WlanNotificationCode code = Wlan.WlanNotificationCode.ScanComplete;
                    try
                    {
                        var networks = ReadNetworks();
                        lock (_lock) { _networks = networks; }
                    }
                    catch (Exception)
                    {
                        code = Wlan.WlanNotificationCode.ScanFail;
                    }
                    WlanNotificationEventHandler handler;
                    lock (_lock) { handler = _closed ? null : WlanNotification; }
                    if (handler != null)
                    {
                        handler(new Wlan.WlanNotificationData(code));
                    }
                });
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                lock (_lock)
                {
                    return (Wlan.WlanAvailableNetwork[])_networks.Clone();
                }
            }

            internal void Close()
            {
                lock (_lock) { _closed = true; }
            }

            private Wlan.WlanAvailableNetwork[] ReadNetworks()
            {
                var list = new List<Wlan.WlanAvailableNetwork>();
                if (!File.Exists(_path)) { return list.ToArray(); }
                foreach (string raw in File.ReadAllLines(_path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) { continue; }
                    int comma = line.LastIndexOf(',');
                    if (comma < 0) { throw new FormatException(SettingName + ": expected ssid,signalQuality in \"" + line + "\""); }
                    byte[] ssid = Encoding.ASCII.GetBytes(line.Substring(0, comma).Trim());
                    var network = new Wlan.WlanAvailableNetwork();
                    network.dot11Ssid.SSIDLength = (uint)Math.Min(ssid.Length, 32);
                    network.dot11Ssid.SSID = new byte[32];
                    Array.Copy(ssid, network.dot11Ssid.SSID, (int)network.dot11Ssid.SSIDLength);
                    network.wlanSignalQuality = uint.Parse(line.Substring(comma + 1).Trim(), CultureInfo.InvariantCulture);
                    list.Add(network);
                }
                return list.ToArray();
            }
        }
    }
}
