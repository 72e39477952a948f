using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace EVTARAFIT.Tests.Devices
{
    /// <summary>Bounded polling for the tests of this folder.</summary>
    internal static class Poll
    {
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// The device list of the System.Management stand-in (SYSTEM_MANAGEMENT_DEVICES_FILE), one file for
    /// the process. Every device the WMI tests find present at start is written before any discovery
    /// starts, because HardwareDiscovery2 shares one cache for the process.
    /// </summary>
    internal static class WmiDevices
    {
        private static readonly string _file = Path.Combine(Path.GetTempPath(), "wmi-" + Guid.NewGuid().ToString("N") + ".txt");
        private static readonly List<string> _lines = new List<string>();

        static WmiDevices()
        {
            _lines.Add(@"ROOT\LEGACY_BEEP\0000|Beep");
            _lines.Add(@"USB\VID_1234&PID_0001\5&1A2B3C4D&0&1|Present Device");
            _lines.Add(@"USB\VID_1234&PID_0003\5&1A2B3C4D&0&3|Leaving Device");
            _lines.Add(@"USB\VID_1234&PID_0011\5&1A2B3C4D&0&4|Old Present");
            _lines.Add(@"USB\VID_1234&PID_0013\5&1A2B3C4D&0&5|Old Leaving");
            _lines.Add(@"FTDIBUS\VID_0403+PID_6001+A1\0000|Not USB");
            _lines.Add(@"USB\VID_1234&PID_0101\6&11&0&1|USB Serial Port (COM4)");
            _lines.Add(@"USB\VID_1234&PID_0103\6&11&0&3|USB Serial Port (COM6)");
            _lines.Add(@"USB\VID_1234&PID_0104\6&11&0&4|USB Composite Device");
            Save();
            Environment.SetEnvironmentVariable("SYSTEM_MANAGEMENT_DEVICES_FILE", _file);
        }

        /// <summary>Makes sure the setting is in place.</summary>
        public static void Ready()
        {
        }

        public static void Plug(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                Save();
            }
        }

        public static void Unplug(string deviceIdStart)
        {
            lock (_lines)
            {
                _lines.RemoveAll(l => l.StartsWith(deviceIdStart, StringComparison.Ordinal));
                Save();
            }
        }

        /// <summary>Replaced in one step, so the watchers never read half a file.</summary>
        private static void Save()
        {
            string temp = _file + ".tmp";
            File.WriteAllLines(temp, _lines.ToArray());
            if (File.Exists(_file))
            {
                File.Replace(temp, _file, null);
            }
            else
            {
                File.Move(temp, _file);
            }
        }
    }
}
