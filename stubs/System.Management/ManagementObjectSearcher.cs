// Stand-in for System.Management's ManagementObjectSearcher / ManagementScope: a WQL
// "SELECT * FROM class" query answered from the device setting (see PnPDeviceSource).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Options = new ConnectionOptions();
        }

        public ConnectionOptions Options { get; private set; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _queryString = queryString;
        }

        /// <summary>
        /// Runs the query now and returns the instances found.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(
                PnPDeviceSource.Read(PnPDeviceSource.ClassFromQuery(_queryString, false)));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
