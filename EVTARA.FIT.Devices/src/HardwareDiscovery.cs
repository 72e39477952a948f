using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Management;

using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Class that listens for WMI events and notifies subscribers of matched Hardware IDs.
    /// </summary>
    /// <remarks>
    /// By default, this class listens for Hardware IDs that are added via the AddHardwareID() method. However, you can override this behavior by
    /// specifying your own policy with the Filter property. For convenience, there are two policies defined for the user:
    /// <list type="bullet">
    /// <item><description><b>FilterByHardwareIDs = true:</b> Filters events by those Hardware IDs added via AddHardwareID(). This is the default behavior.</description></item>
    /// <item><description><b>FilterByHardwareIDs = false:</b> No filtering is performed. In this mode, all events will be raised.</description></item>
    /// </list>
    /// </remarks>
    /// <example>
    /// The following example provides an example of how to configure the filter policy and manage a listener.
    /// <code>
    /// HardwareDiscovery HDW = new HardwareDiscovery(hardwareIDs);
    /// HDW.DeviceArrived += new EventHandler&lt;HardwareDiscoveryEventArgs&gt;(OnDeviceArrived);
    /// HDW.FilterByHardwareIDs = true;
    /// HDW.InitializeNotification();
    /// </code>
    /// </example>
    public class HardwareDiscovery : IDiscoveryBase<HardwareDiscoveryInfo>
    {
        /// <summary>
        /// The watchers are static so one pair of WMI subscriptions serves every instance; they
        /// exist only while at least one instance is registered in _ArrivedHandlers.
        /// </summary>
        private static ManagementEventWatcher _DeleteWatcher;
        private static ManagementEventWatcher _AddWatcher;

        /// <summary>
        /// Constructs a HardwareDiscovery object with the specified hardware IDs to filter by.
        /// </summary>
        /// <param name="filterByIDs">The hardware IDs to filter by.</param>
        public HardwareDiscovery(IEnumerable<HardwareID> filterByIDs)
            : this()
        {
            Configure(filterByIDs);
        }

        private static ILogger Logger = LoggingService.GetLogger(typeof(HardwareDiscovery));
        private Dictionary<HardwareID, object> _hardwareIDs;
        /// <summary>
        /// Last accepted arrival time per ID, used to drop a repeat arrival seen within 250 ms of
        /// the previous one.
        /// </summary>
        private Dictionary<HardwareID, DateTime> _arrivalTimes;
        /// <summary>
        /// Same role as _arrivalTimes but for removals, kept separate so an arrival never
        /// suppresses a following removal.
        /// </summary>
        private Dictionary<HardwareID, DateTime> _departerTimes;
        private Predicate<HardwareID> _filterFunction;
        private bool _isListening;
        /// <summary>
        /// Guards _hardwareIDs and both time tables, because WMI events arrive on watcher threads
        /// while callers may configure IDs at the same time.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Raised when a device has arrived.
        /// </summary>
        public event EventHandler<HardwareDiscoveryEventArgs> DeviceArrived;

        /// <summary>
        /// Raised when a device has been removed.
        /// </summary>
        public event EventHandler<HardwareDiscoveryEventArgs> DeviceRemoved;

        /// <summary>
        /// Constructs a HardwareDiscovery object wthout specifying the hardware IDs to filter by.
        /// </summary>
        public HardwareDiscovery()
            : base()
        {
            _hardwareIDs = new Dictionary<HardwareID, object>();
            _arrivalTimes = new Dictionary<HardwareID, DateTime>();
            _departerTimes = new Dictionary<HardwareID, DateTime>();

            _filterFunction = DefaultFilterFunction;
        }

        /// <summary>
        /// Default filter: passes only IDs registered through Configure or AddHardwareID.
        /// </summary>
        private bool DefaultFilterFunction(HardwareID devID)
        {
            bool result;
            lock (_lock)
                result = _hardwareIDs.ContainsKey(devID);
            return result;
        }

        private bool NoOpFilterFunction(HardwareID devID)
        {
            return true;
        }

        /// <summary>
        /// Initializes the internal WMI listeners for receiving device events and notifies all from this class of those events.
        /// </summary>
        public void InitializeNotification()
        {
            // Guarded by _isListening so repeated calls do not register this instance twice in the
            // static handler lists.
            if (!_isListening)
            {
                _isListening = true;
                _ArrivedHandlers.Add(OnHardwareIDArrived);
                _RemovedHandlers.Add(OnHardwareIDRemoved);
                // Starts the shared watchers only if this is the first listening instance; later
                // instances just join the handler lists.
                UpdateStaticWMIEvents();
            }
        }

        private static void UpdateStaticWMIEvents()
        {
            // Creation happens only when no watcher exists yet and someone is listening; teardown
            // only when the watchers exist and the last listener has left.
            if (_AddWatcher == null && _ArrivedHandlers.Count > 0)
            {
                CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
                // The culture is switched to en-US while the WMI queries are built and started,
                // then restored below; if an exception is thrown in between, the thread keeps
                // en-US.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;

                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceDeletionEvent";
                // WITHIN 1 second sets the WMI polling interval, so an event can reach the
                // handlers up to about a second after the device changes.
                query.WithinInterval = new TimeSpan(0, 0, 0, 0, 1000);
                query.Condition = "TargetInstance ISA 'Win32_PnPEntity'";
                _DeleteWatcher = new ManagementEventWatcher(scope, query);

                query = new WqlEventQuery();
                query.EventClassName = "__InstanceCreationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 0, 0, 1000);
                query.Condition = "TargetInstance ISA 'Win32_PnPEntity'";
                _AddWatcher = new ManagementEventWatcher(scope, query);

                _DeleteWatcher.EventArrived += wmi_USBRemoved;
                _AddWatcher.EventArrived += wmi_USBInserted;

                _DeleteWatcher.Start();
                _AddWatcher.Start();

                Thread.CurrentThread.CurrentCulture = previousCulture;

                Logger.Debug("WMI listeners inialized and started.");
            }
            else if (_AddWatcher != null && _ArrivedHandlers.Count == 0)
            {
                if (_DeleteWatcher != null)
                {
                    // The handler is detached before Stop so no callback runs on a watcher that is
                    // being released.
                    _DeleteWatcher.EventArrived -= wmi_USBRemoved;
                    _DeleteWatcher.Stop();
                    _DeleteWatcher = null;
                }

                if (_AddWatcher != null)
                {
                    _AddWatcher.EventArrived -= wmi_USBInserted;
                    _AddWatcher.Stop();
                    _AddWatcher = null;
                }

                Logger.Debug("WMI listeners stopped and disposed");
            }
        }

        /// <summary>
        /// Replaces the whole ID set under one lock, so a concurrent filter check sees either the
        /// old set or the new one, never a partial mix; the lock is re-entrant, so the nested
        /// AddHardwareID call is fine.
        /// </summary>
        public void Configure(IEnumerable<HardwareID> hardwareIDs)
        {
            lock (_lock)
            {
                _hardwareIDs.Clear();
                foreach (var h in hardwareIDs)
                    AddHardwareID(h);
            }
        }

        /// <summary>
        /// Adds hardware ID filters the internal listeners will use when the filter property is set to FilterByHardwareIDs.
        /// </summary>
        /// <param name="id">The device ID to add to the internal filter.</param>
        public void AddHardwareID(HardwareID id)
        {
            lock (_lock)
            {
                // Duplicate IDs are ignored rather than throwing.
                if (!_hardwareIDs.ContainsKey(id))
                    _hardwareIDs.Add(id, null);
            }
        }

        /// <summary>
        /// Gets or sets the filter predicate that specifies whether the internal WMI listeners emit events.
        /// </summary>
        public Predicate<HardwareID> Filter
        {
            get
            {
                return _filterFunction;
            }
            set
            {
                // A null predicate is rejected because the event and query paths call it without a
                // null check.
                if (value == null)
                    throw new ArgumentNullException();
                _filterFunction = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to filter device events by the hardware IDs added via AddHardwareID().
        /// </summary>
        /// <remarks>
        /// To filter by specific hardware IDs, use the AddHardwareID() method before initializing notifications.
        /// </remarks>
        public bool FilterByHardwareIDs
        {
            get {
                // Compares delegates by target and method, so this is true only while the default
                // filter on this same instance is set; a custom predicate reads as false.
                return _filterFunction == DefaultFilterFunction;
            }
            set
            {
                if (value)
                    _filterFunction = DefaultFilterFunction;
                else
                    _filterFunction = NoOpFilterFunction;
            }
        }

        public IEnumerable<HardwareID> HardwareIDs
        {
            get {
                // Returns a copy taken under the lock, so callers may enumerate it while IDs are
                // being changed.
                IEnumerable<HardwareID> result = null;
                lock (_lock)
                    result = _hardwareIDs.Keys.ToList();
                return result;
            }
        }

        /// <summary>
        /// Lists devices already present, applying the current filter; it needs no listener and
        /// does not record anything in the arrival table.
        /// </summary>
        public IEnumerable<HardwareDiscoveryInfo> GetAvailableDevices()
        {
            Logger.Debug("Querying WMI for available devices: {0}", String.Join(", ", HardwareIDs.Select<HardwareID, string>(h => h.ToString()).ToArray()));

            List<HardwareDiscoveryInfo> result = new List<HardwareDiscoveryInfo>();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity"))
            {
                foreach (ManagementObject wmiObj in searcher.Get())
                {
                    object idObj = wmiObj["DeviceID"];

                    HardwareID id;
                    // Entries without a DeviceID, or whose DeviceID HardwareID cannot parse, are
                    // skipped silently.
                    if (idObj != null && HardwareID.TryParse(idObj.ToString(), out id))
                    {
                        lock (_lock)
                        {
                            if (_filterFunction(id))
                                result.Add(new HardwareDiscoveryInfo(id, wmiObj));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shared across instances; their count decides whether the static WMI watchers run.
        /// </summary>
        private static List<Action<HardwareID, ManagementBaseObject>> _ArrivedHandlers = new List<Action<HardwareID, ManagementBaseObject>>();
        private static List<Action<HardwareID, ManagementBaseObject>> _RemovedHandlers = new List<Action<HardwareID, ManagementBaseObject>>();

        static void wmi_USBInserted(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject wmiObj = null;

            // The event's TargetInstance is taken as the first property that holds an embedded WMI
            // object.
            wmiObj = e.NewEvent.Properties.OfType<PropertyData>().Select(p => p.Value).OfType<ManagementBaseObject>().FirstOrDefault();

            if (wmiObj != null)
            {
                object idObj = wmiObj["DeviceID"];

                HardwareID hdwID;
                if (idObj != null && HardwareID.TryParse(idObj.ToString(), out hdwID))
                {
                    // Enumerates a copy so an instance disposing on another thread cannot break
                    // the loop while it changes the list.
                    foreach (var handler in _ArrivedHandlers.ToList())
                    {
                        handler(hdwID, wmiObj);
                    }
                }
            }
        }

        static void wmi_USBRemoved(object sender, EventArrivedEventArgs e)
        {
            ManagementBaseObject wmiObj = null;

            wmiObj = e.NewEvent.Properties.OfType<PropertyData>().Select(p => p.Value).OfType<ManagementBaseObject>().FirstOrDefault();

            if (wmiObj != null)
            {
                object idObj = wmiObj["DeviceID"];

                HardwareID hdwID;
                if (idObj != null && HardwareID.TryParse(idObj.ToString(), out hdwID))
                {
                    foreach (var handler in _RemovedHandlers.ToList())
                    {
                        handler(hdwID, wmiObj);
                    }
                }
            }
        }


        private void OnHardwareIDArrived(HardwareID devID, ManagementBaseObject mbo)
        {
            bool shouldRaise = false;

            lock (_lock)
            {
                // The filter check and time update share one lock so two near-simultaneous events
                // for one ID cannot both be raised.
                if (_filterFunction(devID))
                {
                    //if the event arrived for the same ID within 250ms then don't raise
                    if (_arrivalTimes.ContainsKey(devID) && (DateTime.Now - _arrivalTimes[devID]).TotalMilliseconds < 250)
                        shouldRaise = false;
                    else
                        shouldRaise = true;

                    // The time is updated even when the event is dropped, so a steady burst under
                    // 250 ms apart keeps suppressing.
                    _arrivalTimes[devID] = DateTime.Now;
                }
            }

            // The event is raised outside the lock so subscriber code cannot block other WMI
            // callbacks or deadlock on _lock.
            if (shouldRaise && DeviceArrived != null)
            {
                Logger.Debug("Raising DeviceArrived event for " + devID.ToString());
                DeviceArrived(this, new HardwareDiscoveryEventArgs(devID, mbo, DiscoveryEventType.ItemArrived));
            }
        }

        private void OnHardwareIDRemoved(HardwareID devID, ManagementBaseObject mbo)
        {
            bool shouldRaise = false;

            lock (_lock)
            {
                if (_filterFunction(devID))
                {
                    // Same 250 ms de-duplication as arrivals, using the departure table.
                    if (_departerTimes.ContainsKey(devID) && (DateTime.Now - _departerTimes[devID]).TotalMilliseconds < 250)
                        shouldRaise = false;
                    else
                        shouldRaise = true;

                    _departerTimes[devID] = DateTime.Now;
                }
            }
                if (shouldRaise && DeviceRemoved != null)
                {
                    Logger.Debug("Raising DeviceRemoved event for " + devID.ToString());
                    DeviceRemoved(this, new HardwareDiscoveryEventArgs(devID, mbo, DiscoveryEventType.ItemRemoved));
                }

        }

        public void Dispose()
        {
            // Removes this instance from the shared lists; when it was the last one, the update
            // call below stops the watchers.
            _ArrivedHandlers.Remove(OnHardwareIDArrived);
            _RemovedHandlers.Remove(OnHardwareIDRemoved);

            UpdateStaticWMIEvents();
        }

        /// <summary>
        /// The generic discovery interface is not supported; callers must use GetAvailableDevices
        /// and the typed DeviceArrived and DeviceRemoved events.
        /// </summary>
        IEnumerable<HardwareDiscoveryInfo> IDiscoveryBase<HardwareDiscoveryInfo>.GetAvailableItems()
        {
            throw new NotSupportedException();
        }

        event EventHandler<DiscoveryEventArgs<HardwareDiscoveryInfo>> IDiscoveryBase<HardwareDiscoveryInfo>.ItemArrived
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }

        event EventHandler<DiscoveryEventArgs<HardwareDiscoveryInfo>> IDiscoveryBase<HardwareDiscoveryInfo>.ItemRemoved
        {
            add { throw new NotSupportedException(); }
            remove { throw new NotSupportedException(); }
        }
    }

    public class HardwareDiscoveryEventArgs : DiscoveryEventArgs<HardwareDiscoveryInfo>
    {
        public HardwareDiscoveryEventArgs(HardwareID deviceID, ManagementBaseObject wmiObject, DiscoveryEventType eventType)
            : base(new HardwareDiscoveryInfo(deviceID, wmiObject), eventType)
        {
        }

        public HardwareID HardwareID
        {
            get
            {
                return Item.HardwareID;
            }
        }

        public ManagementBaseObject WMIObject
        {
            get
            {
                return Item.WMIObject;
            }
        }
    }

    public class HardwareDiscoveryInfo : IDiscoverable
    {
        public HardwareDiscoveryInfo(HardwareID deviceID, ManagementBaseObject wmiObject)
        {
            HardwareID = deviceID;
            WMIObject = wmiObject;
        }
        /// <summary>
        /// UniqueID is set only by this constructor; objects built from a WMI object leave Name and
        /// UniqueID null.
        /// </summary>
        public HardwareDiscoveryInfo(HardwareID hardwareID, string name)
        {
            HardwareID = hardwareID;
            Name = name;

            UniqueID = HardwareID.ToString();

            // Example: an ID plus name "Scope" gives UniqueID "<id> Scope"; a blank name leaves
            // just the ID text.
            if (!String.IsNullOrWhiteSpace(Name))
                UniqueID += " " + Name;
        }

        public HardwareID HardwareID
        {
            get; private set;
        }

        public ManagementBaseObject WMIObject
        {
            get; private set;
        }

        public string Name
        {
            get ; private set;
        }

        public string UniqueID
        {
            get; private set;
        }
    }


}
