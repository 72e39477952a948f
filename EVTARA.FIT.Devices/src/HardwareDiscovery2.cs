using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;
using System.Globalization;

using System.Threading;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Discovery service for USB devices based on their hardware ID. V2 or higher.
    /// </summary>
    public class HardwareDiscovery2 : IDiscovery<HardwareDiscoveryInfo>, IDisposable
    {
        /// <summary>
        /// Kept as a set so filtering is a hash lookup; duplicate IDs passed to the constructor
        /// collapse to one entry.
        /// </summary>
        private HashSet<HardwareID> _hardwareIDs;
        /// <summary>
        /// Static, so every instance shares one DiscoveryImpl and one pair of WMI watchers; each
        /// instance only adds its own filter on top of the shared cache.
        /// </summary>
        private static DiscoveryImpl _DiscoveryImpl;
        private static ILogger Logger = LoggingService.GetLogger(typeof(HardwareDiscovery2));

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareDiscovery2"/> class.
        /// </summary>
        /// <param name="hardwareIDs">The hardware IDs.</param>
        public HardwareDiscovery2(IEnumerable<HardwareID> hardwareIDs)
        {
            // An empty sequence yields an empty set, which PassesFilter treats as "match
            // everything", not "match nothing". A null sequence throws here, before any
            // registration happens.
            _hardwareIDs = new HashSet<HardwareID>(hardwareIDs);

            // The shared DiscoveryImpl is created lazily on first construction and never released
            // afterwards; only its watchers are stopped when the listener count drops to zero.
            if (_DiscoveryImpl == null)
            {
                _DiscoveryImpl = new DiscoveryImpl();
            }

            // register on the discovery impl
            _DiscoveryImpl.ItemArrived += new EventHandler<HardwareDiscoveryInfo>(discoveryImpl_ItemArrived);
            _DiscoveryImpl.ItemRemoved += new EventHandler<HardwareDiscoveryInfo>(discoveryImpl_ItemRemoved);

            // Handlers are attached before the count goes up, so by the time the watchers start
            // this instance is already subscribed and misses no event raised by them.
            _DiscoveryImpl.OnListenerAdded();
        }

        /// <summary>
        /// Occurs when an item matching a requested hardware ID is plugged in.
        /// </summary>
        public event EventHandler<HardwareDiscoveryInfo> ItemArrived;
        /// <summary>
        /// Occurs when an item matching a requested hardware ID is unplugged.
        /// </summary>
        public event EventHandler<HardwareDiscoveryInfo> ItemRemoved;

        /// <summary>
        /// Returns a list of HardwareDiscoveryEvents that are currently plugged in.
        /// </summary>
        /// <returns>The list of matching items that are currently plugged in.</returns>
        public IEnumerable<HardwareDiscoveryInfo> GetAvailableItems()
        {
            // The ID list is formatted eagerly for the log even when debug output is off.
            Logger.Debug("Querying for available devices: {0}",
                string.Join(", ",
                    _hardwareIDs.Select(h => h.ToString()).ToArray()));

            // ToArray takes a snapshot, so callers can enumerate the result while the shared cache
            // keeps changing on WMI threads.
            return (from i in _DiscoveryImpl.GetAvailableItems()
                    where PassesFilter(i)
                    select i).ToArray();
        }

        /// <summary>
        /// Matching uses HardwareID equality, which includes InterfaceID, so a filter built from
        /// VID and PID alone only matches devices whose parsed ID also has no InterfaceID.
        /// </summary>
        private bool PassesFilter(HardwareDiscoveryInfo info)
        {
            if (_hardwareIDs.Count == 0)
            {
                return true; // no filter, allow all
            }
            else
            {
                return _hardwareIDs.Contains(info.HardwareID);
            }
        }

        private void discoveryImpl_ItemArrived(object sender, HardwareDiscoveryInfo info)
        {
            // These handlers run on WMI watcher threads, not the thread that created the instance,
            // so subscribers must marshal if they need a particular thread.
            if (ItemArrived != null && PassesFilter(info))
            {
                Logger.Debug("Raising DeviceArrived event for " + info.HardwareID.ToString());
                ItemArrived(this, info);
            }
        }

        private void discoveryImpl_ItemRemoved(object sender, HardwareDiscoveryInfo info)
        {
            if (ItemRemoved != null && PassesFilter(info))
            {
                Logger.Debug("Raising DeviceRemoved event for " + info.HardwareID.ToString());
                ItemRemoved(this, info);
            }
        }

        ///<summary>
        /// Disposable. Make sure to call this.
        /// </summary>
        public void Dispose()
        {
            // Removing a freshly created delegate works because delegate equality compares target
            // and method, not instance.
            _DiscoveryImpl.ItemArrived -= new EventHandler<HardwareDiscoveryInfo>(discoveryImpl_ItemArrived);
            _DiscoveryImpl.ItemRemoved -= new EventHandler<HardwareDiscoveryInfo>(discoveryImpl_ItemRemoved);


            // Each instance must be disposed exactly once: a second call drops the shared count
            // again and can stop the watchers while other instances still listen, or push the
            // count below zero so they never restart.
            _DiscoveryImpl.OnListenerRemoved();
        }

        /// <summary>
        /// Performs a single WMI query and returns the currently plugged in
        /// devices whose hardware ID is in the given list.
        /// </summary>
        /// <param name="hardwareIDs">The hardware IDs to match.</param>
        /// <returns>The matching items that are currently plugged in.</returns>
        public static IEnumerable<HardwareDiscoveryInfo> GetAvailableItems(IEnumerable<HardwareID> hardwareIDs)
        {
            // Unlike the instance method, an empty list here matches nothing, and the query
            // bypasses the shared cache and watchers entirely.
            HashSet<HardwareID> ids = new HashSet<HardwareID>(hardwareIDs);
            foreach (HardwareDiscoveryInfo info in DiscoveryImpl.Query())
            {
                if (ids.Contains(info.HardwareID))
                {
                    yield return info;
                }
            }
        }

        /// <summary>
        /// Items are keyed by HardwareDiscoveryInfo.UniqueID, so two devices reporting the same key
        /// share one entry and the later one wins.
        /// </summary>
        private class DiscoveryImpl : DiscoveryBase<HardwareDiscoveryInfo, string>
        {
            private bool _initialQueryDone = false;
            private ManagementEventWatcher _DeleteWatcher;
            private ManagementEventWatcher _AddWatcher;
            private int _listenerCount;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="DiscoveryImpl"/> class.
            /// </summary>
            public DiscoveryImpl()
                : base(info => info.UniqueID) // key selector
            {
            }


            /// <summary>
            /// Calls to this method are logged in a reference counter.
            /// </summary>
            /// <remarks>When the reference count is &gt; 0, WMI watchers are created to notify of changes
            /// to the system otherwise they are shut down. You should call this when you add a 
            /// listener to the event.</remarks>
            public void OnListenerAdded()
            {
                // The counter is not synchronized; concurrent construction or disposal from
                // several threads can lose increments or decrements.
                _listenerCount++;
                UpdateWMIEvents();
            }

            /// <summary>
            /// Calls to this method are logged in a reference counter.
            /// </summary>
            /// <remarks>When the reference count is &gt; 0, WMI watchers are created to notify of changes
            /// to the system otherwise they are shut down. You should call this when you remove a 
            /// listener from the event.</remarks>
            public void OnListenerRemoved()
            {
                _listenerCount--;
                UpdateWMIEvents();
            }

            public void UpdateWMIEvents()
            {
                // Watchers exist exactly while the count is above zero; _AddWatcher doubles as the
                // "running" flag for both watchers.
                if (_AddWatcher == null && _listenerCount > 0)
                {
                    // Save the current culture and change it to en-US to get around a known issue
                    // with WMI failing to receive events when non-US settings are used.
                    // NOTE: this solution will only work for applications is running under en-US
                    //       and is another WMI or non-WMI related problem on non en-US machines.
                    CultureInfo orgCulture = Thread.CurrentThread.CurrentCulture;
                    // The culture change is thread-wide. If anything below throws, the original
                    // culture is not restored on this thread.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                    ManagementScope scope = new ManagementScope(@"root\CIMV2");
                    scope.Options.EnablePrivileges = true; // not sure why this is needed to sometime, its never gives a speical exception
                    
                    WqlEventQuery q;
                    q = new WqlEventQuery();
                    q.EventClassName = "__InstanceDeletionEvent";
                    // WITHIN 1 makes WMI poll once per second, so arrival and removal events can
                    // lag up to about a second behind the hardware change.
                    q.WithinInterval = new TimeSpan(0, 0, 0, 0, 1000); // query for arrival every 1000ms
                    // Every PnP entity is watched, not just USB ones; non-matching devices are
                    // dropped later when the DeviceID does not parse as a VID/PID.
                    q.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";
                    _DeleteWatcher = new ManagementEventWatcher(scope, q);

                    q = new WqlEventQuery();
                    q.EventClassName = "__InstanceCreationEvent";
                    q.WithinInterval = new TimeSpan(0, 0, 0, 0, 1000); // query for arrival every 1000ms
                    q.Condition = @"TargetInstance ISA 'Win32_PnPEntity'";
                    _AddWatcher = new ManagementEventWatcher(scope, q);

                    _DeleteWatcher.EventArrived += new EventArrivedEventHandler(wmi_USBRemoved);
                    _AddWatcher.EventArrived += new EventArrivedEventHandler(wmi_USBInserted);

                    // Both watchers start only after their handlers are attached, so no early
                    // event goes unhandled.
                    _DeleteWatcher.Start();
                    _AddWatcher.Start();

                    Thread.CurrentThread.CurrentCulture = orgCulture;

                    Logger.Debug("WMI listeners inialized and started.");
                }
                else if (_AddWatcher != null && _listenerCount == 0)
                {
                    if (_DeleteWatcher != null)
                    {
                        _DeleteWatcher.EventArrived -= new EventArrivedEventHandler(wmi_USBRemoved);
                        // Stop alone is called; the watcher objects are not disposed, just dropped
                        // for collection.
                        _DeleteWatcher.Stop();
                        _DeleteWatcher = null;
                    }

                    if (_AddWatcher != null)
                    {
                        _AddWatcher.EventArrived -= new EventArrivedEventHandler(wmi_USBInserted);
                        _AddWatcher.Stop();
                        _AddWatcher = null;
                    }

                    Logger.Debug("WMI listeners stopped and disposed");
                }
            }

            /// <summary>
            /// NewEvent carries TargetInstance as an embedded object; the first property holding a
            /// ManagementBaseObject is taken to be it.
            /// </summary>
            private void wmi_USBInserted(object sender, EventArrivedEventArgs e)
            {
                // extract the device info from the WMI message
                var info = e.NewEvent.Properties.OfType<PropertyData>()
                    .Select(p => p.Value).OfType<ManagementBaseObject>().FirstOrDefault();

                if (info != null)
                {
                    HardwareDiscoveryInfo hardwareIDInfo = GetHardwareDiscoveryInfo(info);
                    if (hardwareIDInfo != null)
                    {                        
                        // Devices whose DeviceID has no parsable VID/PID give null and never enter
                        // the cache.
                        AddItem(hardwareIDInfo);
                    }
                }
            }

            private void wmi_USBRemoved(object sender, EventArrivedEventArgs e)
            {
                // extract the device info from the WMI message
                var info = e.NewEvent.Properties.OfType<PropertyData>()
                    .Select(p => p.Value).OfType<ManagementBaseObject>().FirstOrDefault();

                if (info != null)
                {
                    // get the old HardwareDiscoveryInfo from the cache
                    HardwareDiscoveryInfo removedInfo = GetHardwareDiscoveryInfo(info);
                    if (removedInfo != null)
                    {
                        HardwareDiscoveryInfo hardwareIDInfo = null;                        
                        // Removals for devices never cached (arrived before the initial query
                        // while unwatched, or filtered out) are ignored silently.
                        if (Items.TryGetValue(removedInfo.UniqueID, out hardwareIDInfo))
                        {
                            RemoveItem(hardwareIDInfo);
                        }
                    }
                }
            }

            private void DoInitialQuery()
            {
                Logger.Debug("Performing initial WMI query...");

                lock (_lock)
                {
                    // The cache is filled directly, without raising ItemArrived, so devices
                    // already present at start never produce arrival events.
                    foreach (HardwareDiscoveryInfo hardwareIDInfo in Query())
                    {
                        Items[hardwareIDInfo.UniqueID] = hardwareIDInfo;
                    }
                }

                Logger.Debug("Finished initial WMI query. Found {0} items.", Items.Count);
                // The flag is set outside the lock, so two first calls to GetAvailableItems on
                // different threads can both run the full query; the indexer assignment keeps the
                // result free of duplicates.
                _initialQueryDone = true;
            }

            /// <summary>
            /// Performs a single WMI query and returns the list of 
            /// USB devices with hardware IDs.
            /// </summary>
            /// <returns>The list of hardware IDs of currently plugged in devices.</returns>
            public static IEnumerable<HardwareDiscoveryInfo> Query()
            {
                // The query runs lazily; the searcher is disposed only when enumeration finishes
                // or the enumerator is disposed.
                using (ManagementObjectSearcher searcher =
                        new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity"))
                {
                    // use the "using" idiom to help clean up WMI-mess on the heap
                    foreach (ManagementObject result in searcher.Get())
                    {
                        HardwareDiscoveryInfo info = GetHardwareDiscoveryInfo(result);
                        if (info != null)
                        {
                            yield return info;
                        }
                    }
                }
            }

            protected override void PreviewGetAvailableItems()
            {
                if (!_initialQueryDone)
                {
                    DoInitialQuery();
                }
            }

            /// <summary>
            /// Extracts the hardware ID from the given management object.
            /// </summary>
            private static HardwareDiscoveryInfo GetHardwareDiscoveryInfo(ManagementBaseObject mbo)
            {
                // Indexing a property absent from the object throws, not returns null;
                // Win32_PnPEntity always defines DeviceID, though its value may be null.
                object deviceID = mbo["DeviceID"];

                HardwareID hardwareID;
                if (deviceID != null &&
                    HardwareID.TryParse(deviceID.ToString(), out hardwareID))
                {
                    string name = null;
                    try
                    {
                        // Name can be null on some PnP entries; ToString on it throws and the
                        // catch leaves name null.
                        name = mbo["Name"].ToString(); // catch NPE
                    }
                    catch
                    {
                        /*do nothing*/
                    }

                    return new HardwareDiscoveryInfo(hardwareID, name);
                }

                return null;
            }
        }
    }
}
