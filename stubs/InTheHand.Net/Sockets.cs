// Stand-in for the 32feet.NET (InTheHand.Net.Personal) namespace InTheHand.Net.Sockets: BluetoothClient and
// BluetoothDeviceInfo. A device's RFCOMM serial port is a TCP connection to 127.0.0.1 on the port that the file named
// by INTHEHAND_DEVICES_FILE gives for it (see DeviceTable.cs); connecting to an unpaired device first asks the
// registered BluetoothWin32Authentication handlers to pair.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    /// <summary>What is known of one remote device, as of its creation or last Refresh.</summary>
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(DeviceEntry entry)
        {
            DeviceAddress = entry.Address;
            Update(entry);
        }

        public BluetoothAddress DeviceAddress { get; private set; }
        public string DeviceName { get; private set; }
        public ClassOfDevice ClassOfDevice { get; private set; }
        public bool Authenticated { get; private set; }
        public bool Connected { get; private set; }

        /// <summary>Reads the device's state anew.</summary>
        public void Refresh()
        {
            DeviceEntry entry = DeviceTable.Find(DeviceAddress);
            if (entry != null)
            {
                Update(entry);
            }
            else
            {
                Connected = DeviceTable.IsConnected(DeviceAddress);
            }
        }

        /// <summary>SDP query; fails with a SocketException when the device does not answer (not in range).</summary>
        public ServiceRecord[] GetServiceRecords(Guid service)
        {
            DeviceEntry entry = DeviceTable.FindInRange(DeviceAddress);
            if (service != BluetoothService.SerialPort || (entry.TcpPort <= 0 && entry.Channel < 0))
            {
                return new ServiceRecord[0];
            }
            return new[] { new ServiceRecord(entry.Channel, entry.ServiceName) };
        }

        private void Update(DeviceEntry entry)
        {
            DeviceName = entry.Name;
            ClassOfDevice = new ClassOfDevice(entry.ClassOfDevice);
            Authenticated = entry.Paired;
            Connected = DeviceTable.IsConnected(DeviceAddress);
        }

        public override bool Equals(object obj)
        {
            var other = obj as BluetoothDeviceInfo;
            return other != null && other.DeviceAddress.Equals(DeviceAddress);
        }

        public override int GetHashCode()
        {
            return DeviceAddress.GetHashCode();
        }
    }

    /// <summary>An RFCOMM client connection and device inquiry.</summary>
    public class BluetoothClient : IDisposable
    {
        private TcpClient _tcp;

        internal BluetoothAddress RemoteAddress { get; private set; }

        /// <summary>Connects to the device's serial port service.</summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            DeviceEntry entry = DeviceTable.FindInRange(address);
            if (service != BluetoothService.SerialPort || entry.TcpPort <= 0)
            {
                throw new SocketException((int)SocketError.ConnectionRefused);
            }
            ConnectTo(entry);
        }

        /// <summary>Connects to the RFCOMM channel given in the end point.</summary>
        public void Connect(BluetoothEndPoint remoteEP)
        {
            DeviceEntry entry = DeviceTable.FindInRange(remoteEP.Address);
            if (entry.TcpPort <= 0 || entry.Channel < 0 || remoteEP.Port != entry.Channel)
            {
                throw new SocketException((int)SocketError.ConnectionRefused);
            }
            ConnectTo(entry);
        }

        public bool Connected
        {
            get { return _tcp != null && _tcp.Connected; }
        }

        public NetworkStream GetStream()
        {
            if (!Connected) { throw new InvalidOperationException("The client is not connected."); }
            return _tcp.GetStream();
        }

        /// <summary>Devices by pairing state: paired ones when authenticated or remembered is set, unpaired ones when
        /// unknown is set.</summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            return DeviceTable.Load()
                .Where(e => ((authenticated || remembered) && e.Paired) || (unknown && !e.Paired))
                .Take(maxDevices)
                .Select(e => new BluetoothDeviceInfo(e))
                .ToArray();
        }

        /// <summary>Inquiry: every device in range; each is also reported through BluetoothWin32Events.InRange.</summary>
        public BluetoothDeviceInfo[] DiscoverDevicesInRange()
        {
            var found = DeviceTable.Load().Select(e => new BluetoothDeviceInfo(e)).ToArray();
            foreach (var device in found)
            {
                BluetoothWin32Events.RaiseInRange(device);
            }
            return found;
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            DeviceTable.RemoveClient(this);
            if (_tcp != null)
            {
                _tcp.Close();
                _tcp = null;
            }
        }

        /// <summary>True while the link's socket is open and the peer has not closed it.</summary>
        internal bool LinkAlive
        {
            get
            {
                TcpClient tcp = _tcp;
                try
                {
                    Socket s = tcp == null ? null : tcp.Client;
                    return s != null && s.Connected && !(s.Poll(0, SelectMode.SelectRead) && s.Available == 0);
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        private void ConnectTo(DeviceEntry entry)
        {
            if (!entry.Paired)
            {
                BluetoothWin32Authentication.Pair(entry);
            }
            var tcp = new TcpClient();
            try
            {
                tcp.Connect(IPAddress.Loopback, entry.TcpPort);
            }
            catch
            {
                tcp.Close();
                throw;
            }
            _tcp = tcp;
            RemoteAddress = entry.Address;
            DeviceTable.AddClient(this);
        }
    }
}
