// Stand-in for System.Management's ManagementEventWatcher / WqlEventQuery: like WMI's
// "WITHIN n" polling, the watcher re-reads the device setting (see PnPDeviceSource) every
// WithinInterval and raises __InstanceCreationEvent / __InstanceDeletionEvent for the
// instances that appeared / disappeared since the previous read (instances are told apart by
// DeviceID).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public string EventClassName { get; set; }

        public TimeSpan WithinInterval { get; set; }

        public string Condition { get; set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public class ManagementEventWatcher
    {
        private const string CreationEvent = "__InstanceCreationEvent";
        private const string DeletionEvent = "__InstanceDeletionEvent";

        private readonly object _lock = new object();
        private Timer _timer;
        private readonly WqlEventQuery _query;
        private Dictionary<string, ManagementObject> _known;

        /// <summary>
        /// The scope is ignored here, while the System.Management watcher connects to it.
        /// </summary>
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            _query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        /// <summary>
        /// Takes the present instances as the starting point and begins polling.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    return;
                }
                _known = ReadInstances() ?? new Dictionary<string, ManagementObject>();
                TimeSpan interval = _query.WithinInterval > TimeSpan.Zero ? _query.WithinInterval : TimeSpan.FromSeconds(1);
                _timer = new Timer(Poll, null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private Dictionary<string, ManagementObject> ReadInstances()
        {
            try
            {
                var result = new Dictionary<string, ManagementObject>(StringComparer.OrdinalIgnoreCase);
                // Only the class named by ISA in the condition is used, and any other clause of
                // the condition is ignored. WMI, by contrast, filters the events by the whole
                // condition.
                foreach (ManagementObject obj in PnPDeviceSource.Read(PnPDeviceSource.ClassFromQuery(_query.Condition, true)))
                {
                    result[(string)obj["DeviceID"]] = obj;
                }
                return result;
            }
            catch (IOException)
            {
                // The setting file is being replaced; the next poll reads it.
                return null;
            }
        }

        private void Poll(object state)
        {
            if (!Monitor.TryEnter(_lock))
            {
                return;
            }

            List<ManagementObject> changed;
            try
            {
                if (_timer == null)
                {
                    return;
                }
                Dictionary<string, ManagementObject> current = ReadInstances();
                if (current == null)
                {
                    return;
                }

                if (string.Equals(_query.EventClassName, CreationEvent, StringComparison.OrdinalIgnoreCase))
                {
                    changed = current.Where(p => !_known.ContainsKey(p.Key)).Select(p => p.Value).ToList();
                }
                else if (string.Equals(_query.EventClassName, DeletionEvent, StringComparison.OrdinalIgnoreCase))
                {
                    changed = _known.Where(p => !current.ContainsKey(p.Key)).Select(p => p.Value).ToList();
                }
                else
                {
                    // Any event class other than creation or deletion, such as
                    // __InstanceModificationEvent, never gives events in this stub, whereas WMI
                    // reports them.
                    changed = new List<ManagementObject>();
                }
                _known = current;
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            foreach (ManagementObject instance in changed)
            {
                var properties = new[]
                {
                    new PropertyData("SECURITY_DESCRIPTOR", null),
                    new PropertyData("TargetInstance", instance),
                    new PropertyData("TIME_CREATED", (ulong)DateTime.UtcNow.ToFileTimeUtc())
                };
                EventArrivedEventHandler handler = EventArrived;
                if (handler != null)
                {
                    handler(this, new EventArrivedEventArgs(new ManagementBaseObject(properties)));
                }
            }
        }
    }
}
