/*
 * Keeps a live set of connected Bluetooth streams for known devices whose class of device passes a
 * filter. A one-second timer polls the radio. Streams whose device reports disconnected get a
 * removal item, and matching devices that are in range but not connected get an arrival item.
 * Every arrival and removal goes through one ThreadProcQueue, whether it comes from the poll,
 * PairAndConnect, UnpairDevice or stream disposal. ThreadProcRoutine applies it under
 * _collectionsLock, which is also the base class's lock. When the machine has no Bluetooth radio,
 * the queue, the timer and the InRange subscription are not started.
 */
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Timers;

namespace EVTARA.FIT.Devices
{
    public class BluetoothDiscovery : DiscoveryBase<BluetoothStream, BluetoothAddress>,
        IBluetoothDiscovery, IDiscovery<IMessageStream<byte[]>>
    {
        private static ILogger Logger = LoggingService.GetLogger("BluetoothDiscovery");

        /// <summary>
        /// Carries DiscoveryItems to ThreadProcRoutine; the stream set is changed only from items
        /// queued here, never inline by the public methods.
        /// </summary>
        private ThreadProcQueue<DiscoveryItem> _threadProcQueue;
        /// <summary>
        /// Devices the poll has queued for arrival. A device leaves this set only when its connect
        /// succeeds, so a device whose connect failed is not queued again by the poll.
        /// </summary>
        private ISet<BluetoothDeviceInfo> _pendingConnections;
        private System.Timers.Timer _inRangePollTimer;

        /// <summary>
        /// Set while a poll tick runs; _connecting is set while a connect runs on the queue thread;
        /// the poll skips its tick while either flag is set.
        /// </summary>
        private bool _scanning;
        private bool _connecting;
        /// <summary>
        /// Starts null, so InRange events are dropped until GetAvailableUnpairedDevices creates it;
        /// that method falls back on its contents when an inquiry finds nothing.
        /// </summary>
        private Set<BluetoothDeviceInfo> _inRangeEventSet;

        /// <summary>
        /// Guards Items and the stream set; _inRangeLock guards only _inRangeEventSet, so radio
        /// events never wait on a connect that holds _collectionsLock.
        /// </summary>
        private object _collectionsLock = new object();
        private object _inRangeLock = new object();
        /// <summary>
        /// Read once at construction; when false, the device queries return empty lists,
        /// PairAndConnect returns false and UnpairDevice does nothing.
        /// </summary>
        private bool _machineSupportsBluetooth;
        private ISet<int> _classOfDeviceFilter;

        /// <summary>
        /// Optional; when null, NewBluetoothStream builds a default BluetoothStream.
        /// </summary>
        private Func<BluetoothDeviceInfo, BluetoothStream> _streamFactoryFunc;

        // Define the event handlers.
        private EventHandler<IMessageStream<byte[]>> _itemArrived;
        private EventHandler<IMessageStream<byte[]>> _itemRemoved;
        
        public BluetoothDiscovery(IEnumerable<int> classOfDeviceFilter = null, Func<BluetoothDeviceInfo, BluetoothStream> streamFactory = null)
            : base(d => d.DeviceInfo.DeviceAddress)
        {
            // A null filter becomes an empty set, which IsMatch treats as matching every device.
            if (classOfDeviceFilter == null)
            {
                _classOfDeviceFilter = new HashSet<int>();
            }
            else
            {
                _classOfDeviceFilter = new HashSet<int>(classOfDeviceFilter);
            }

            _streamFactoryFunc = streamFactory;

            // Points the inherited lock at _collectionsLock, so base-class item access and this
            // class share one monitor.
            _lock = _collectionsLock;

            // Any radio present counts as Bluetooth support.
            _machineSupportsBluetooth = BluetoothRadio.AllRadios.Count() > 0;

            // Created either way so Enqueue calls are valid, but started only when a radio exists.
            _threadProcQueue = new ThreadProcQueue<DiscoveryItem>(this.ThreadProcRoutine, null, false);
            if (_machineSupportsBluetooth)
            {
                _threadProcQueue.Start();
            }
            _pendingConnections = new HashSet<BluetoothDeviceInfo>();

            _inRangePollTimer = new System.Timers.Timer();
            _inRangePollTimer.Elapsed += inRangePollTimer_Elapsed;
            // The handler stops the timer for the length of its run and restarts it in its finally
            // block, so ticks do not overlap.
            _inRangePollTimer.Interval = 1 * 1000; // Poll for new BT devices every second.
            if (_machineSupportsBluetooth)
            {
                _inRangePollTimer.Start();
            }

            if (_machineSupportsBluetooth)
            {
                var events = BluetoothWin32Events.GetInstance();
                // GetInstance can return null, in which case no InRange events are received.
                if (events != null)
                {
                    events.InRange += events_InRange;
                }
            }
        }

        private void inRangePollTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A connect holds _collectionsLock on the queue thread, so polling now would block on
            // the lock below; the tick is skipped instead.
            if (_scanning || _connecting)
            {
                return;
            }

            _scanning = true;
            // Stopped before the scan so no further Elapsed callback starts a second scan.
            _inRangePollTimer.Stop();

            try
            {
                // Remove disconnected streams. The copy is taken under the lock, as Items requires.
                List<BluetoothStream> streams;
                lock (_collectionsLock)
                {
                    streams = Items.Values.ToList();
                }
                foreach (var stream in streams)
                {
                    // Refresh re-reads the device state from the radio and runs on the copied list
                    // outside the lock.
                    stream.DeviceInfo.Refresh();

                    if (!stream.DeviceInfo.Connected)
                    {
                        Logger.Debug("BluetoothStream not connected anymore.");
                        // A removal queued twice does no harm, because ThreadProcRoutine ignores a
                        // removal for an unknown address.
                        _threadProcQueue.Enqueue(new DiscoveryItem(stream.DeviceInfo, false));
                    }
                }

                // Add connected streams.
                using (var bClient = new BluetoothClient())
                {
                    // Asks for up to 255 devices, taking authenticated and remembered ones but not
                    // unknown ones, so only devices the machine already knows are candidates.
                    foreach (var device in bClient.DiscoverDevices(255, true, true, false, false))
                    {
                        if (IsMatch(device))
                        {
                            // The && chain runs the service query in IsInRange only for devices
                            // that match, are not connected and are not already pending.
                            if (!device.Connected && !_pendingConnections.Contains(device) && IsInRange(device))
                            {
                                Logger.Debug("Queueing added device {0}", device.DeviceAddress);
                                _pendingConnections.Add(device);
                                _threadProcQueue.Enqueue(new DiscoveryItem(device, true));
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when a discovery call throws, so polling goes on.
                _scanning = false;
                _inRangePollTimer.Start();
            }
        }

        /// <summary>
        /// Marked non-user code so the debugger does not stop on the SocketException it catches.
        /// </summary>
        [DebuggerNonUserCode]
        private bool IsInRange(BluetoothDeviceInfo deviceInfo)
        {
            try
            {
                // Asks the device for its serial-port service records; getting an answer counts as
                // in range, and the records themselves are discarded.
                deviceInfo.GetServiceRecords(BluetoothService.SerialPort);
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
            }

            return false;
        }

        /// <summary>
        /// Runs on the queue thread under _collectionsLock. An arrival for a known address connects
        /// nothing and reports success, and a removal for an unknown address is ignored, so queuing
        /// the same item twice does no harm.
        /// </summary>
        private void ThreadProcRoutine(DiscoveryItem item)
        {
            var deviceInfo = item.DeviceInfo;
            var address = deviceInfo.DeviceAddress;

            lock (_collectionsLock)
            {
                if (item.IsArrival)
                {
                    // Process arrival only if device does not exist.
                    if (!this.Items.ContainsKey(address))
                    {
                        // Kept set for the whole connect so the poll stays out while the lock is
                        // held.
                        _connecting = true;

                        try
                        {
                            var btStream = NewBluetoothStream(deviceInfo);
                            // Connect can fail without throwing, so the result is read from
                            // IsConnected.
                            btStream.Connect();

                            if (!btStream.IsConnected)
                            {
                                // Disposed before the Disposed handler is attached, so this
                                // failure queues no removal.
                                btStream.Dispose();
                                Logger.Warn("Failed to connect BT stream " + address);
                                item.Successful = false;
                                // Only PairAndConnect supplies a wait handle; poll items carry
                                // none.
                                if (item.ConnectWaitHandle != null)
                                {
                                    item.ConnectWaitHandle.Set();
                                }
                            }
                            else
                            {
                                _pendingConnections.Remove(deviceInfo);
                                // A stream closed from elsewhere then queues its own removal
                                // through btStream_Disposed.
                                btStream.Disposed += btStream_Disposed;

                                Logger.Debug("Successfully connected BT stream " + address);

                                Logger.Trace("Adding BT stream {0}...", address);
                                this.AddItem(btStream);
                                Logger.Trace("Added BT stream " + address);

                                item.Successful = true;
                                if (item.ConnectWaitHandle != null)
                                {
                                    item.ConnectWaitHandle.Set();
                                }
                            }
                        }
                        finally
                        {
                            // Cleared even when a connect call throws, or the poll would skip
                            // every tick.
                            _connecting = false;
                        }
                        return;
                    }

                    // The address already has a stream, for example from an arrival the poll
                    // queued earlier, so a waiting PairAndConnect is told it is connected.
                    item.Successful = true;
                    if (item.ConnectWaitHandle != null)
                    {
                        item.ConnectWaitHandle.Set();
                    }
                }
                else // Removal.
                {
                    // Process removal only if device exists.
                    if (this.Items.ContainsKey(address))
                    {
                        var btStream = this.Items[address];
                        // Detached before Dispose so disposing the stream does not queue another
                        // removal for it.
                        btStream.Disposed -= btStream_Disposed;

                        Logger.Trace("Removing BT stream {0}...", address);
                        this.RemoveItem(btStream);
                        Logger.Trace("Removed BT stream " + address);

                        btStream.Dispose();
                        // Removal items never carry a wait handle, so nothing is signalled here.
                        item.Successful = true;
                    }
                }
            }
        }

        /// <summary>
        /// Override point for the stream type; the factory passed to the constructor takes
        /// precedence over the default.
        /// </summary>
        protected virtual BluetoothStream NewBluetoothStream(BluetoothDeviceInfo deviceInfo)
        {
            if (_streamFactoryFunc != null)
            {
                return _streamFactoryFunc(deviceInfo);
            }

            return new BluetoothStream(deviceInfo, 1024);
        }

        protected virtual bool IsMatch(BluetoothDeviceInfo deviceInfo)
        {
            // An empty filter matches all devices; a filter holding 5 matches only devices whose
            // ClassOfDevice.ValueAsInt32 is 5.
            return _classOfDeviceFilter.Count == 0
                || _classOfDeviceFilter.Contains(deviceInfo.ClassOfDevice.ValueAsInt32);
        }

        private void btStream_Disposed(object sender, EventArgs e)
        {
            // Senders that are not BluetoothStream are ignored.
            var btStream = sender as BluetoothStream;
            if (btStream != null)
            {
                Logger.Trace("Bluetooth stream closed {0}", btStream.ConnectionString);

                // Enqueue removal process.
                _threadProcQueue.Enqueue(new DiscoveryItem(btStream.DeviceInfo, false));
            }
        }

        private void events_InRange(object sender, BluetoothWin32RadioInRangeEventArgs e)
        {
            lock (_inRangeLock)
            {
                // Events are dropped when no set is collecting, when the event carries no device
                // or when the device fails the filter.
                if (_inRangeEventSet != null && e.Device != null && IsMatch(e.Device))
                {
                    _inRangeEventSet.Add(e.Device);
                }
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="BluetoothDeviceInfo"/>
        /// for the already paired devices currently in range.
        /// </summary>
        /// <returns>A <see cref="IEnumerable{T}"/> collection of <see cref="BluetoothDeviceInfo"/></returns>
        public IEnumerable<BluetoothDeviceInfo> GetAvailablePairedDevices()
        {
            // Returns the device info of each stream currently held, refreshed under the lock, not
            // a fresh radio query.
            var devices = new List<BluetoothDeviceInfo>();

            if (_machineSupportsBluetooth)
            {
                lock (_collectionsLock)
                {
                    IEnumerable<BluetoothStream> streams = GetAvailableItems();
                    foreach (var stream in streams)
                    {
                        stream.DeviceInfo.Refresh();
                        devices.Add(stream.DeviceInfo);
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Gets a collection of <see cref="BluetoothDeviceInfo"/>
        /// for the devices currently in range that are not paired.
        /// </summary>
        /// <returns>A <see cref="IEnumerable{T}"/> collection of <see cref="BluetoothDeviceInfo"/></returns>
        public IEnumerable<BluetoothDeviceInfo> GetAvailableUnpairedDevices()
        {
            var devices = new Set<BluetoothDeviceInfo>();

            if (_machineSupportsBluetooth)
            {
                lock (_inRangeLock)
                {
                    // A new set is created at the start of each call, so events from earlier calls
                    // are not reported.
                    _inRangeEventSet = new Set<BluetoothDeviceInfo>();
                }

                using (var bClient = new BluetoothClient())
                {
                    // Runs an inquiry and keeps matching devices that are not authenticated.
                    IEnumerable<BluetoothDeviceInfo> bdis = bClient.DiscoverDevicesInRange()
                        .Where(bdi => IsMatch(bdi) && !bdi.Authenticated);
                    devices.AddRange(bdis);
                }

                // Only when the inquiry found nothing are the devices reported by InRange events
                // during the call used; the set is then reset to null.
                if (devices.Count == 0)
                {
                    lock (_inRangeLock)
                    {
                        if (_inRangeEventSet != null)
                        {
                            devices.AddRange(_inRangeEventSet);
                        }

                        _inRangeEventSet = null;
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Gets a collection of <see cref="BluetoothDeviceInfo"/>
        /// for the already paired devices.
        /// </summary>
        /// <returns>A <see cref="IEnumerable{T}"/> collection of <see cref="BluetoothDeviceInfo"/></returns>
        public IEnumerable<BluetoothDeviceInfo> GetAllPairedDevices()
        {
            // Lists every authenticated matching device the radio knows, whether connected or not.
            var devices = new List<BluetoothDeviceInfo>();

            if (_machineSupportsBluetooth)
            {
                using (BluetoothClient bClient = new BluetoothClient())
                {
                    foreach (var device in bClient.DiscoverDevices(255, true, true, false, false))
                    {
                        if (IsMatch(device)
                            && device.Authenticated)
                        {
                            devices.Add(device);
                        }
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Pairs and connects to the specified Bluetooth device.
        /// </summary>
        /// <param name="deviceInfo">The connection device info.</param>
        /// <returns>true if device is successfully paired and connected.</returns>
        /// <exception cref="System.ArgumentNullException">deviceInfo is null.</exception>
        public bool PairAndConnect(BluetoothDeviceInfo deviceInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }

            if (!_machineSupportsBluetooth)
            {
                return false;
            }

            // Check if device is already connected.
            lock (_collectionsLock)
            {
                // A device that already has a stream returns true without queuing anything.
                if (Items.ContainsKey(deviceInfo.DeviceAddress))
                {
                    Logger.Debug("Bluetooth device at address \"{0}\" already paired and connected. Ignoring request.",
                        deviceInfo.DeviceAddress);
                    return true;
                }
            }

            ManualResetEvent waitHandle = new ManualResetEvent(false);

            var item = new DiscoveryItem(deviceInfo, true)
            {
                ConnectWaitHandle = waitHandle
            };
            // The item waits behind any items already queued by the poll.
            _threadProcQueue.Enqueue(item);

            // The return value of WaitOne is not checked; the result comes from item.Successful,
            // which starts false, so a timeout before the queue thread sets it gives false.
            waitHandle.WaitOne(60000); // wait 60 secs

            // Get the most recent state of the device.
            deviceInfo.Refresh();

            return item.Successful;
        }

        public void UnpairDevice(BluetoothDeviceInfo deviceInfo)
        {
            if (!_machineSupportsBluetooth)
            {
                return;
            }

            // Removes the pairing through the platform security API before the stream is closed.
            BluetoothSecurity.RemoveDevice(deviceInfo.DeviceAddress);

            // Also close BluetoothStream if exists.
            if (Items.ContainsKey(deviceInfo.DeviceAddress))
            {
                // If Dispose raises Disposed, btStream_Disposed queues a removal as well;
                // ThreadProcRoutine ignores whichever removal comes second because the address is
                // already gone.
                Items[deviceInfo.DeviceAddress].Dispose();

                // Enqueue removal process.
                _threadProcQueue.Enqueue(new DiscoveryItem(deviceInfo, false));
            }
        }

        /// <summary>
        /// Base handling runs first, then the IDiscovery ItemArrived subscribers are called with
        /// the stream.
        /// </summary>
        protected override void OnItemArrived(BluetoothStream item)
        {
            base.OnItemArrived(item);

            // Raise event.
            if (_itemArrived != null)
            {
                _itemArrived(this, item);
            }
        }

        protected override void OnItemRemoved(BluetoothStream item)
        {
            base.OnItemRemoved(item);

            // Raise event.
            if (_itemRemoved != null)
            {
                _itemRemoved(this, item);
            }
        }

        #region IDiscovery<IMessageStream<byte[]>> Members

        /// <summary>
        /// Exposes the base item list through the byte-message interface.
        /// </summary>
        IEnumerable<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.GetAvailableItems()
        {
            return base.GetAvailableItems();
        }

        event EventHandler<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemArrived
        {
            add { _itemArrived += value; }
            remove { _itemArrived -= value; }
        }

        event EventHandler<IMessageStream<byte[]>> IDiscovery<IMessageStream<byte[]>>.ItemRemoved
        {
            add { _itemRemoved += value; }
            remove { _itemRemoved -= value; }
        }

        #endregion

        #region Embedded Types

        /// <summary>
        /// One unit of queued work. The queue thread writes Successful and signals
        /// ConnectWaitHandle, and PairAndConnect reads Successful after the wait.
        /// </summary>
        private class DiscoveryItem
        {
            public bool IsArrival;
            public BluetoothDeviceInfo DeviceInfo;
            public EventWaitHandle ConnectWaitHandle;
            public bool Successful;

            /// <summary>
            /// Leaves every field at its default: a removal with no device and no wait handle.
            /// </summary>
            public DiscoveryItem()
            {
            }

            public DiscoveryItem(BluetoothDeviceInfo deviceInfo, bool isArrival)
            {
                this.IsArrival = isArrival;
                this.DeviceInfo = deviceInfo;
            }
        }

        #endregion
    }
}
