// Stand-in for the 32feet.NET (InTheHand.Net.Personal) types BluetoothAddress and BluetoothEndPoint:
// a 48-bit device address and an address with an RFCOMM channel, as used by the callers.
using System;
using System.Globalization;

namespace InTheHand.Net
{
    /// <summary>A 48-bit Bluetooth device address.</summary>
    public sealed class BluetoothAddress
    {
        private readonly long _value;

        private BluetoothAddress(long value)
        {
            _value = value & 0xFFFFFFFFFFFFL;
        }

        /// <summary>Parses 12 hex digits, with or without ':' or '-' separators.</summary>
        internal static BluetoothAddress Parse(string text)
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

    /// <summary>A device address with an RFCOMM channel (the service class is not used).</summary>
    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service, int port)
        {
            Address = address;
            Port = port;
        }

        internal BluetoothAddress Address { get; private set; }
        internal int Port { get; private set; }
    }
}
