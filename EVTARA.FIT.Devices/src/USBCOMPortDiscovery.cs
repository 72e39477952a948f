using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;

using EVTARA.FIT.Logging;

using EVTARA.FIT.Communication.Discovery;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// A class that contains information about a COM port.
    /// </summary>
    public class COMPortInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="COMPortInfo"/> class.
        /// </summary>
        /// <param name="portName">Name of the port i.e. COM4.</param>
        /// <param name="hardwareID">The hardware ID matching the COM port that was discovered.</param>
        public COMPortInfo(string portName, HardwareID hardwareID)
        {
            PortName = portName;
            HardwareID = hardwareID;
        }

        /// <summary>
        /// Port name i.e. COM4.
        /// </summary>
        public string PortName { get; private set; }
        /// <summary>
        /// The hardware ID matching the COM port that was discovered. 
        /// </summary>
        /// <remarks>Note: it is possible for multiple ports to have the same hardware ID.</remarks>
        public HardwareID HardwareID { get; private set; }
    }

    public class USBCOMPortDiscovery : DiscoveryBase<COMPortInfo, string>, IDisposable
    {
        private HardwareDiscovery2 _hardwareDisco;
        private IEnumerable<HardwareID> _hardwareIDs;
        private bool _initialQueryDone = false;
        private static ILogger Logger = LoggingService.GetLogger(typeof(USBCOMPortDiscovery));
        /// <summary>
        /// Greedy match from "(COM" to the last ")" in the name, e.g. "USB Serial Port (COM4)"
        /// gives "(COM4)".
        /// </summary>
        private static readonly Regex _COMPortRegex = new Regex(@"\(COM.+\)");

        /// <summary>
        /// Initializes a new instance of the <see cref="USBCOMPortDiscovery"/> class.
        /// </summary>
        /// <param name="hardwareIDs">The hardware IDs to match.</param>
        public USBCOMPortDiscovery(IEnumerable<HardwareID> hardwareIDs)
            : base(i => i.PortName)
        {
            // The caller's sequence is kept as-is, so a lazy or mutable sequence can later differ
            // from the filter HardwareDiscovery2 copied.
            _hardwareIDs = hardwareIDs;

            // Creating this starts or shares the WMI watchers, so Dispose must be called to
            // release the listener count.
            _hardwareDisco = new HardwareDiscovery2(hardwareIDs);
            _hardwareDisco.ItemArrived += new EventHandler<HardwareDiscoveryInfo>(hardwareDisco_ItemArrived);
            _hardwareDisco.ItemRemoved += new EventHandler<HardwareDiscoveryInfo>(hardwareDisco_ItemRemoved);
        }

        
        void hardwareDisco_ItemArrived(object sender, HardwareDiscoveryInfo e)
        {
            COMPortInfo info = GetCOMPortInfo(e);
            if (info != null)
            {
                AddItem(info);   
            }
        }

        void hardwareDisco_ItemRemoved(object sender, HardwareDiscoveryInfo e)
        {
            // Removal is keyed by port name parsed from the device name, so a device without a
            // "(COMn)" suffix is never tracked here.
            string comPortName = GetCOMPortName(e.Name);
            if (comPortName != null && Items.ContainsKey(comPortName))
            {
                COMPortInfo info = Items[comPortName];
                RemoveItem(info); 
            }
        }

        private static COMPortInfo GetCOMPortInfo(HardwareDiscoveryInfo item)
        {
            string comPortName = GetCOMPortName(item.Name);
            if (comPortName != null)
            {
                return new COMPortInfo(comPortName, item.HardwareID);
            }
            else
            {
                return null;
            }
           
        }

        /// <summary>
        /// Parses a "long name" string and extracts the com port number.
        /// </summary>
        /// <param name="longName">The long name.</param>
        public static string GetCOMPortName(string longName)
        {
            string name = null;
            try
            {
                var match = _COMPortRegex.Matches(longName).Cast<Match>().FirstOrDefault();
                if (match != null)
                {
                    // Strips the surrounding parentheses: "(COM4)" becomes "COM4".
                    name = match.Value.Substring(1, match.Value.Length - 2);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(
                    String.Format("Failed to get COM port name from long name \"{0}\".", longName), ex);
            }
            return name;
        }

        /// <summary>
        /// Gets the list of hardware IDs this discovery object is using as filter criteria.
        /// </summary>
        public IEnumerable<HardwareID> HardwareIDs { get { return _hardwareIDs; } }

        protected override void PreviewGetAvailableItems()
        {
            if (!_initialQueryDone)
            {
                // populate here
                foreach (HardwareDiscoveryInfo item in _hardwareDisco.GetAvailableItems())
                {
                    string comPortName = GetCOMPortName(item.Name);
                    if (comPortName != null)
                    {
                        // Filled directly, without arrival events, matching the initial behaviour
                        // of the shared hardware discovery. Two devices on the same port name keep
                        // the last one.
                        Items[comPortName] = new COMPortInfo(comPortName, item.HardwareID);
                    }
                }

                // Not synchronized with the event handlers, so a device arriving during this first
                // pass may be added by both paths; keying by port name keeps one entry.
                _initialQueryDone = true;
            }
        }

        /// <summary>
        /// Must be called when object is no longer needed.
        /// </summary>
        public void Dispose()
        {
            _hardwareDisco.Dispose();
        }
    }
}
