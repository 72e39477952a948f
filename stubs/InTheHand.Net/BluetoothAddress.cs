// Stand-in for the 32feet.NET (InTheHand.Net.Personal) types BluetoothAddress and BluetoothEndPoint:
// a 48-bit device address and an address/service/channel triple, as used by the callers.
using System;
using System.Globalization;

namespace InTheHand.Net
{
    /// <summary>A 48-bit Bluetooth device address.</summary>
    public sealed class BluetoothAddress
    {
        private readonly long _value;

        public BluetoothAddress(long value)
        {
            _value = value & 0xFFFFFFFFFFFFL;
        }

        /// <summary>Parses 12 hex digits, with or without ':' or '-' separators.</summary>
        public static BluetoothAddress Parse(string text)
        {
            if (text == null) { throw new ArgumentNullException("text"); }
            string digits = text.Replace(":", "").Replace("-", "").Trim();
            if (digits.Length != 12) { throw new FormatException("A Bluetooth address has 12 hex digits: " + text); }
            return new BluetoothAddress(long.Parse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public override bool Equals(object obj)
        {
            BluetoothAddress other = obj as BluetoothAddress;
            return other != null && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value.ToString("X12", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A device address with a service class and an RFCOMM channel.</summary>
    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service, int port)
        {
            Address = address;
            Service = service;
            Port = port;
        }

        public BluetoothAddress Address { get; private set; }
        public Guid Service { get; private set; }
        public int Port { get; private set; }
    }
}
