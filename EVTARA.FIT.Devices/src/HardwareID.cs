using System;
using System.Linq;

using System.Globalization;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Represents a particular hardware device that is connected over USB.
    /// </summary>
    /// <remarks>
    /// The VID/PID is a unique identifier for a USB device type. This identifier is 
    /// used for device discovery when searching the system.
    /// </remarks>
    public struct HardwareID
    {
        /// <summary>
        /// Vendor ID. Specifies a particular vendor who is manufacturing
        /// the device. VIDs are unique to vendors and obtained from the
        /// USB Implementers Forum.
        /// </summary>
        public int VID;
        
        /// <summary>
        /// Product ID. Specifies the type of device being produced by the vendor.
        /// </summary>
        public int PID;

        /// <summary>
        /// Gets or sets the current instance of the device. Specifies the 
        /// location where the device is plugged in. If the device is the only device
        /// of the same type is plugged in, this value may be null.
        /// </summary>
        public string InterfaceID;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareID"/> class.
        /// </summary>
        /// <param name="vid">The device vendor id.</param>
        /// <param name="pid">The device product id.</param>
        public HardwareID(int vid, int pid)
            : this(vid, pid, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareID"/> class.
        /// </summary>
        /// <param name="vid">The device vendor id.</param>
        /// <param name="pid">The device product id.</param>
        /// <param name="interfaceID">The device interface id.</param>
        public HardwareID(int vid, int pid, string interfaceID)
        {
            this.VID = vid;
            this.PID = pid;
            this.InterfaceID = interfaceID;
        }

        /// <summary>
        /// Determines whether the object is equal to another.
        /// </summary>
        /// <param name="obj">The other object.</param>
        /// <returns>
        /// True if equal; false otherwise.
        /// </returns>
        public override bool Equals(object obj)
        {
            // InterfaceID is compared with string ==, so ordinal and case-sensitive; null equals
            // only null.
            return obj is HardwareID &&
                ((HardwareID)obj).VID == this.VID &&
                ((HardwareID)obj).PID == this.PID &&
                ((HardwareID)obj).InterfaceID == this.InterfaceID;
        }

        /// <summary>
        /// Tests for equality.
        /// </summary>
        /// <param name="d1">object d1.</param>
        /// <param name="d2">object d2.</param>
        /// <returns>True if equal, otherwise false.</returns>
        public static bool operator ==(HardwareID d1, HardwareID d2)
        {
            return (d1.VID == d2.VID && d1.PID == d2.PID && d1.InterfaceID == d2.InterfaceID);
        }

        /// <summary>
        /// Tests for inequality.
        /// </summary>
        /// <param name="d1">object d1.</param>
        /// <param name="d2">object d2.</param>
        /// <returns>True d1 and d2 are not the same, otherwise false.</returns>
        public static bool operator !=(HardwareID d1, HardwareID d2)
        {
            return !(d1.VID == d2.VID && d1.PID == d2.PID && d1.InterfaceID == d2.InterfaceID);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Example: VID 0x1234, PID 0x5678 with no InterfaceID hash to 0x12345678. PID is not
            // masked, but parsing caps it at four hex digits.
            return ((VID << 16) | PID) ^ (InterfaceID != null ? InterfaceID.GetHashCode() : 0);
        }

        /// <summary>
        /// Letters and digits are both allowed here, so non-hex text can match; TryParseHardwareID
        /// then rejects it. The optional group captures the interface part up to and including the
        /// last backslash.
        /// </summary>
        static Regex VID_PID_Regex = new Regex(@"VID_[A-Z0-9]{4}&PID_[A-Z0-9]{4}(&.+\\){0,1}", RegexOptions.IgnoreCase);
        /// <summary>
        /// Parses the hardware ID from a string.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="id">The id.</param>
        public static bool TryParse(string s, out HardwareID id)
        {
            // On failure the out value is the all-zero ID, which equals None.
            id = new HardwareID();

            // TryParse throws on a null string, since Regex.IsMatch does not accept null.
            if (VID_PID_Regex.IsMatch(s))
            {
                if (TryParseHardwareID(VID_PID_Regex.Match(s).Value, out id))
                    return true;
            }
            return false;
        }
        

        /// <summary>
        /// Represents a hardware id none.
        /// </summary>
        public static readonly HardwareID None = new HardwareID();

        private static bool TryParseHardwareID(string s, out HardwareID deviceID)
        {
            deviceID = new HardwareID();
           
            // Offsets below assume the match starts with "VID_": VID digits at 4..7 and PID digits
            // at 13..16.
            if (s.Length < "VID_XXXX&PID_XXXX".Length)
            {
                return false;
            }

            int vid;
            // HexNumber does not allow a sign or 0x prefix, so each value stays within 0..0xFFFF.
            if (!int.TryParse(s.Substring(4, 4),
                NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vid))
            {
                return false;
            }

            int pid;
            if (!int.TryParse(s.Substring(13, 4),
                NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pid))
            {
                return false;
            }

            // The trailing part must be longer than the "&" separator. Example:
            // "VID_0403&PID_6001&MI_00\" gives InterfaceID "MI_00" after the trailing backslash is
            // trimmed.
            if (s.Length > "VID_XXXX&PID_XXXX&".Length)
            {
                deviceID.InterfaceID = s.Substring("VID_XXXX&PID_XXXX&".Length).Trim('\\');
            }

            deviceID.VID = vid;
            deviceID.PID = pid;
            return true;
        }

        /// <summary>
        /// Returns the default ToString as used internally.
        /// </summary>
        /// <returns>The standard string representation of the device id.</returns>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(InterfaceID))
            {
                // Four uppercase hex digits, so the result parses back to an equal ID through
                // TryParse.
                return string.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}", VID, PID);
            }
            else
            {
                return string.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}&{2}", VID, PID, InterfaceID);
            }
        }
    }
}
