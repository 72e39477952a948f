// Stand-in for the Managed Wifi API (NativeWifi, a wrapper over the Windows Native Wifi wlanapi): the data types the
// callers read from scans and notifications.
using System;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
        }

        public enum WlanNotificationCode
        {
            ScanComplete,
            ScanFail
        }

        public struct WlanNotificationData
        {
            public WlanNotificationData(WlanNotificationCode code)
            {
                NotificationCode = code;
            }

            public WlanNotificationCode NotificationCode;
        }

        /// <summary>An SSID: up to 32 bytes, of which SSIDLength are used.</summary>
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            public byte[] SSID;
        }

        public struct WlanAvailableNetwork
        {
            public Dot11Ssid dot11Ssid;
            /// <summary>Signal quality, 0 to 100.</summary>
            public uint wlanSignalQuality;
        }
    }
}
