// Stand-in for the Bluetooth radio and the devices it can reach (32feet.NET / the Windows Bluetooth stack).
// The devices come from the file named by the environment variable INTHEHAND_DEVICES_FILE, one device a line:
//   address,name,classOfDevice,tcpPort[,paired][,pin=PIN][,channel=N][,service=NAME]
// address: 12 hex digits; classOfDevice: decimal or 0x hex; tcpPort: port on 127.0.0.1 that serves the device's
// serial port service (0: the device offers none); paired: the device starts paired; pin: pairing uses a legacy PIN
// (else numeric comparison, which needs a confirmation); channel: the RFCOMM channel its SDP record gives; service: the
// service name in that record. Blank lines and lines starting with '#' are skipped. With the variable unset the machine
// has no radio. The file is read anew on each look-up, so a device listed is in range and one removed is gone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    internal class DeviceEntry
    {
        public BluetoothAddress Address;
        public string Name;
        public int ClassOfDevice;
        public int TcpPort;
        public bool Paired;
        public string Pin;
        public int Channel = -1;
        public string ServiceName;
    }

    internal static class DeviceTable
    {
        public const string SettingName = "INTHEHAND_DEVICES_FILE";

        private static readonly object _lock = new object();
        // Pairing made or removed in this process overrides the file's 'paired' flag.
        private static readonly Dictionary<BluetoothAddress, bool> _pairing = new Dictionary<BluetoothAddress, bool>();
        private static readonly List<BluetoothClient> _liveClients = new List<BluetoothClient>();

        public static bool HasRadio
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(SettingName)); }
        }

        public static IList<DeviceEntry> Load()
        {
            var list = new List<DeviceEntry>();
            string path = Environment.GetEnvironmentVariable(SettingName);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { return list; }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) { continue; }
                string[] f = line.Split(',');
                if (f.Length < 4) { throw new FormatException(SettingName + ": expected address,name,classOfDevice,tcpPort in \"" + line + "\""); }
                var e = new DeviceEntry();
                e.Address = BluetoothAddress.Parse(f[0]);
                e.Name = f[1].Trim();
                e.ClassOfDevice = ParseInt(f[2]);
                e.TcpPort = ParseInt(f[3]);
                for (int i = 4; i < f.Length; i++)
                {
                    string opt = f[i].Trim();
                    if (opt.Equals("paired", StringComparison.OrdinalIgnoreCase)) { e.Paired = true; }
                    else if (opt.StartsWith("pin=")) { e.Pin = opt.Substring(4); }
                    else if (opt.StartsWith("channel=")) { e.Channel = ParseInt(opt.Substring(8)); }
                    else if (opt.StartsWith("service=")) { e.ServiceName = opt.Substring(8); }
                }
                lock (_lock)
                {
                    bool paired;
                    if (_pairing.TryGetValue(e.Address, out paired)) { e.Paired = paired; }
                }
                list.Add(e);
            }
            return list;
        }

        public static DeviceEntry Find(BluetoothAddress address)
        {
            return Load().FirstOrDefault(e => e.Address.Equals(address));
        }

        /// <summary>Finds a device in range, or fails as an unanswered radio request does.</summary>
        public static DeviceEntry FindInRange(BluetoothAddress address)
        {
            DeviceEntry entry = Find(address);
            if (entry == null) { throw new SocketException((int)SocketError.TimedOut); }
            return entry;
        }

        public static void SetPaired(BluetoothAddress address, bool paired)
        {
            lock (_lock) { _pairing[address] = paired; }
        }

        public static void AddClient(BluetoothClient client)
        {
            lock (_lock) { _liveClients.Add(client); }
        }

        public static void RemoveClient(BluetoothClient client)
        {
            lock (_lock) { _liveClients.Remove(client); }
        }

        /// <summary>True while a client of this process holds an open link to the device.</summary>
        public static bool IsConnected(BluetoothAddress address)
        {
            BluetoothClient[] clients;
            lock (_lock) { clients = _liveClients.ToArray(); }
            return clients.Any(c => address.Equals(c.RemoteAddress) && c.LinkAlive);
        }

        private static int ParseInt(string text)
        {
            text = text.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
