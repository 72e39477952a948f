// Stand-in for the 32feet.NET (InTheHand.Net.Personal) namespace InTheHand.Net.Bluetooth: radio, service classes,
// class of device, SDP service records, pairing (authentication) requests, in-range events and unpairing, over the
// devices listed in the file named by INTHEHAND_DEVICES_FILE (see DeviceTable.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    /// <summary>Service class ids.</summary>
    public static class BluetoothService
    {
        /// <summary>The Serial Port Profile service class (Bluetooth base UUID 0x1101).</summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
        public static readonly Guid Empty = Guid.Empty;
    }

    /// <summary>The device's class-of-device field.</summary>
    public class ClassOfDevice
    {
        public ClassOfDevice(int value)
        {
            ValueAsInt32 = value;
        }

        public int ValueAsInt32 { get; private set; }

        public override string ToString()
        {
            return ValueAsInt32.ToString("X");
        }
    }

    /// <summary>A local radio; there is one when the device setting is given.</summary>
    public class BluetoothRadio
    {
        private BluetoothRadio() { }

        public static BluetoothRadio[] AllRadios
        {
            get { return DeviceTable.HasRadio ? new[] { new BluetoothRadio() } : new BluetoothRadio[0]; }
        }
    }

    public enum ServiceAttributeId : short
    {
        ServiceRecordHandle = 0x0000,
        ServiceClassIdList = 0x0001,
        ProtocolDescriptorList = 0x0004,
        /// <summary>Service name at the primary language base (0x0100).</summary>
        ServiceName = 0x0100
    }

    /// <summary>One SDP record of a device: its service class, its RFCOMM channel and its name, where the setting gives them.</summary>
    public class ServiceRecord
    {
        private const int PrimaryLanguageBase = 0x0100;
        private readonly string _serviceName;

        internal ServiceRecord(int channel, string serviceName)
        {
            RfcommChannel = channel;
            _serviceName = serviceName;
            var ids = new List<ServiceAttributeId> { ServiceAttributeId.ServiceRecordHandle, ServiceAttributeId.ServiceClassIdList };
            if (channel >= 0) { ids.Add(ServiceAttributeId.ProtocolDescriptorList); }
            if (serviceName != null) { ids.Add(ServiceAttributeId.ServiceName); }
            AttributeIds = ids.AsReadOnly();
        }

        internal int RfcommChannel { get; private set; }

        public IList<ServiceAttributeId> AttributeIds { get; private set; }

        /// <summary>Reads a string attribute at the given offset from the primary language base.</summary>
        /// <exception cref="KeyNotFoundException">The record has no such attribute.</exception>
        public string GetPrimaryMultiLanguageStringAttributeById(ServiceAttributeId id)
        {
            var attr = (ServiceAttributeId)(PrimaryLanguageBase + (int)id);
            if (attr == ServiceAttributeId.ServiceName && _serviceName != null) { return _serviceName; }
            throw new KeyNotFoundException("No attribute " + attr + " in the service record.");
        }
    }

    public static class ServiceRecordHelper
    {
        /// <summary>Returns the record's RFCOMM channel, or -1 if it has none.</summary>
        public static int GetRfcommChannelNumber(ServiceRecord record)
        {
            return record.RfcommChannel;
        }
    }

    public enum BluetoothAuthenticationMethod
    {
        Legacy,
        NumericComparison
    }

    public class BluetoothWin32AuthenticationEventArgs : EventArgs
    {
        internal BluetoothWin32AuthenticationEventArgs(BluetoothDeviceInfo device, BluetoothAuthenticationMethod method)
        {
            Device = device;
            AuthenticationMethod = method;
        }

        public BluetoothDeviceInfo Device { get; private set; }
        public BluetoothAuthenticationMethod AuthenticationMethod { get; private set; }
        /// <summary>The PIN to answer a legacy request with.</summary>
        public string Pin { get; set; }
        /// <summary>Accepts a numeric comparison request.</summary>
        public bool Confirm { get; set; }
        /// <summary>The number shown for comparison; none here.</summary>
        public int? NumberOrPasskey { get { return null; } }
    }

    /// <summary>Registers a handler that answers pairing requests until disposed.</summary>
    public class BluetoothWin32Authentication : IDisposable
    {
        private static readonly List<BluetoothWin32Authentication> _registered = new List<BluetoothWin32Authentication>();
        private readonly EventHandler<BluetoothWin32AuthenticationEventArgs> _handler;

        public BluetoothWin32Authentication(EventHandler<BluetoothWin32AuthenticationEventArgs> handler)
        {
            _handler = handler;
            lock (_registered) { _registered.Add(this); }
        }

        public void Dispose()
        {
            lock (_registered) { _registered.Remove(this); }
        }

        /// <summary>Asks the registered handlers to pair with the device; fails with access denied when none answers rightly.</summary>
        internal static void Pair(DeviceEntry entry)
        {
            BluetoothWin32Authentication[] handlers;
            lock (_registered) { handlers = _registered.ToArray(); }
            var method = entry.Pin != null ? BluetoothAuthenticationMethod.Legacy : BluetoothAuthenticationMethod.NumericComparison;
            foreach (var auth in handlers)
            {
                var args = new BluetoothWin32AuthenticationEventArgs(new BluetoothDeviceInfo(entry), method);
                auth._handler(auth, args);
                bool accepted = method == BluetoothAuthenticationMethod.Legacy ? args.Pin == entry.Pin : args.Confirm;
                if (accepted)
                {
                    DeviceTable.SetPaired(entry.Address, true);
                    return;
                }
            }
            throw new SocketException((int)SocketError.AccessDenied);
        }
    }

    public class BluetoothWin32RadioInRangeEventArgs : EventArgs
    {
        internal BluetoothWin32RadioInRangeEventArgs(BluetoothDeviceInfo device)
        {
            Device = device;
        }

        public BluetoothDeviceInfo Device { get; private set; }
    }

    /// <summary>Radio events; InRange is raised for each device an inquiry finds.</summary>
    public class BluetoothWin32Events
    {
        private static readonly object _lock = new object();
        private static BluetoothWin32Events _instance;

        private BluetoothWin32Events() { }

        public static BluetoothWin32Events GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null) { _instance = new BluetoothWin32Events(); }
                return _instance;
            }
        }

        public event EventHandler<BluetoothWin32RadioInRangeEventArgs> InRange;

        internal static void RaiseInRange(BluetoothDeviceInfo device)
        {
            BluetoothWin32Events instance;
            lock (_lock) { instance = _instance; }
            if (instance != null && instance.InRange != null)
            {
                instance.InRange(instance, new BluetoothWin32RadioInRangeEventArgs(device));
            }
        }
    }

    public static class BluetoothSecurity
    {
        /// <summary>Unpairs the device; returns false if it is not known.</summary>
        public static bool RemoveDevice(BluetoothAddress address)
        {
            DeviceTable.SetPaired(address, false);
            return DeviceTable.Find(address) != null;
        }
    }
}
