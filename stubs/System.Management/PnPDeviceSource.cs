// Stand-in for the WMI provider behind System.Management (Windows Management Instrumentation):
// the Win32_PnPEntity instances are read from the file named by the environment variable
// SYSTEM_MANAGEMENT_DEVICES_FILE, one device a line as "DeviceID|Name" (blank lines and lines starting
// with '#' are skipped). An unset variable or a missing file means no devices.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class PnPDeviceSource
    {
        public const string SettingName = "SYSTEM_MANAGEMENT_DEVICES_FILE";
        public const string PnPEntityClass = "Win32_PnPEntity";

        private static readonly Regex _fromRegex = new Regex(@"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex _isaRegex = new Regex(@"\bISA\s+'(\w+)'", RegexOptions.IgnoreCase);

        /// <summary>
        /// The class a "SELECT ... FROM class" query or a "TargetInstance ISA 'class'" condition names.
        /// </summary>
        public static string ClassFromQuery(string query, bool isCondition)
        {
            Match m = (isCondition ? _isaRegex : _fromRegex).Match(query ?? "");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Reads the current instances of the class; only Win32_PnPEntity has any. Throws IOException
        /// when the file can't be read at the moment.
        /// </summary>
        public static List<ManagementObject> Read(string className)
        {
            var result = new List<ManagementObject>();
            if (!string.Equals(className, PnPEntityClass, StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            string file = Environment.GetEnvironmentVariable(SettingName);
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return result;
            }

            foreach (string line in File.ReadAllLines(file))
            {
                string text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                {
                    continue;
                }

                string[] fields = text.Split(new[] { '|' }, 2);
                var properties = new List<PropertyData>();
                properties.Add(new PropertyData("DeviceID", fields[0].Trim()));
                properties.Add(new PropertyData("Name", fields.Length > 1 ? fields[1].Trim() : null));
                result.Add(new ManagementObject(properties));
            }
            return result;
        }
    }
}
