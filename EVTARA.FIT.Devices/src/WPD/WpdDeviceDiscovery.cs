using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using PortableDeviceApiLib;
using Timer = System.Windows.Forms.Timer;

namespace EVTARA.FIT.Devices.WPD
{
    /// <summary>
    /// Polls for devices once per second on a private STA thread with its own message pump, and
    /// reports changes on the main thread.
    /// </summary>
    public class WpdDeviceDiscovery : DiscoveryBase< WpdDevice, string >, IDisposable
    {
        /// <summary>
        /// In milliseconds. Every tick runs a full device enumeration.
        /// </summary>
        private const int POLL_PERIOD = 1000;

        private PortableDeviceManager _deviceManager;
        private ApplicationContext _appContext;
        private IThreadMarshaller _mainThreadMarshaller;
        private bool _needsInitialEnumeration = true;
        private bool _reenumerating;
        private Timer _pollTimer;
        private Form _backgroundForm;
        private object _lock;
        private ManualResetEvent _pumpStarted = new ManualResetEvent( false );
        /// <summary>
        /// The last known set of device IDs. Each poll is compared with it to find which devices
        /// were added and which were removed.
        /// </summary>
        private Set< string > _deviceIDs;

        /// <summary>
        /// The base class is keyed by DeviceId, and OnAddOrRemove's Items.Get relies on that key.
        /// </summary>
        public WpdDeviceDiscovery()
            : base( w => w.DeviceId )
        {
            _lock = new object();
            _deviceIDs = new Set< string >();
            _mainThreadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            // WPD requires a message pump to pick up events from connecting devices.
            // We're not on a thread that can do this automatically, so we do it
            // ourselves on a separate thread.
            var pumpThread = new Thread( winFormsThread );
            pumpThread.SetApartmentState( ApartmentState.STA );
            pumpThread.Start();

            // Items may be requested, or Dispose called, as soon as this returns, so the form, its
            // handle and the context must exist by then.
            _pumpStarted.WaitOne();
        }

        /// <summary>
        /// Polls run on this thread because a Windows Forms Timer ticks on the thread that runs the
        /// message loop. Application.Run blocks here until ExitThread is called.
        /// </summary>
        private void winFormsThread()
        {
            _backgroundForm = new Form();
            _backgroundForm.ShowInTaskbar = false;
            _backgroundForm.WindowState = FormWindowState.Minimized;

            // force it to render so we get a handle
            _backgroundForm.Shown += ( o, e ) =>
                {
                    _backgroundForm.Hide();
                };

            _appContext = new ApplicationContext();
            _appContext.MainForm = _backgroundForm;

            _pollTimer = new Timer();
            _pollTimer.Interval = POLL_PERIOD;
            _pollTimer.Tick += pollTimer_Tick;
            _pollTimer.Start();

            // The handle is created here, on this thread, so InvokeRequired is right for callers
            // on other threads before the loop has shown the form.
            var handle = _backgroundForm.Handle;
            _pumpStarted.Set();

            Application.Run( _appContext );
        }

        private void pollTimer_Tick(object sender, EventArgs e)
        {
            Reenumerate();
        }

        #region Device Discovery Helper Methods

        private string[] GetConnectedDevices()
        {
            // Every WPD manager call is moved onto the form's thread, so the COM manager is only
            // ever used from that STA thread. The constructor waits until the form's handle
            // exists, which InvokeRequired needs.
            if ( _backgroundForm.InvokeRequired )
            {
                return (string[])_backgroundForm.Invoke( (Func< string[] >)GetConnectedDevices );
            }

            if ( _deviceManager == null )
            {
                _deviceManager = new PortableDeviceManager();
            }

            _deviceManager.RefreshDeviceList();

            // The first call passes null to get the device count only.
            uint pnpDeviceIDCount = 1;
            _deviceManager.GetDevices( null, ref pnpDeviceIDCount );

            var pnpDeviceIDs = new string[0];

            // if IDs found, go ahead and translate them..
            if ( pnpDeviceIDCount > 0 )
            {
                // get the device ids
                pnpDeviceIDs = new string[pnpDeviceIDCount];
                _deviceManager.GetDevices( pnpDeviceIDs, ref pnpDeviceIDCount );
            }
            return pnpDeviceIDs;
        }

        /// <summary>
        /// Overlapping calls are dropped, not made to wait: both the timer and
        /// PreviewGetAvailableItems can call this, and the call in progress may be invoking onto
        /// the other caller's thread. The flag drops a nested call on the thread that holds the lock.
        /// </summary>
        private void Reenumerate()
        {
           // Don't reenumerate more than once at a time.
            if ( _reenumerating || !Monitor.TryEnter( _lock ) )
            {
                return;
            }

            try
            {
                _needsInitialEnumeration = false;
            _reenumerating = true;

                // Blank IDs are dropped so they are never wrapped as devices.
                List< string > newDevicesIDs = GetConnectedDevices().Where( s => !s.IsNullOrWhiteSpace() ).ToList();
            var removed = _deviceIDs.Except( newDevicesIDs ).ToList();
            var added = newDevicesIDs.Except( _deviceIDs ).ToList();

            // only duplicate the list and interrupt the UI thread
            // if there was some change in status.
            if ( added.Count > 0 || removed.Count > 0 )
            {
                _deviceIDs.Clear();
                _deviceIDs.AddRange( newDevicesIDs );
                // The set is updated before the change is passed to the main thread, so the next
                // poll compares against the new state.
                _mainThreadMarshaller.Invoke
                (
                    new Action< List< string >, List< string > >( OnAddOrRemove ),
                    added,
                    removed
                );
            }

            }
            finally
            {
                // Cleared even when a device manager call throws, or every later poll would return.
                _reenumerating = false;
                Monitor.Exit( _lock );
            }
        }

        /// <summary>
        /// Removals run before additions, so an ID that went away and came back between polls is
        /// not seen twice.
        /// </summary>
        private void OnAddOrRemove( List< string > addedIds, List< string > removedIds )
        {
            // Add and remove fire off on the main thread.
            foreach ( var id in removedIds )
            {
                var wpdDevice = Items.Get( id );
                if ( wpdDevice != null )
                {
                    RemoveItem( wpdDevice );
                }
            }

            foreach ( var id in addedIds )
            {
                AddItem( new WpdDevice( id ) );
            }
        }

        /// <summary>
        /// The first request for items does a synchronous enumeration, so callers are not left with
        /// an empty list until the first tick.
        /// </summary>
        protected override void PreviewGetAvailableItems()
        {
            if ( _needsInitialEnumeration )
            {
                Reenumerate();
            }
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Stops the pump thread, which also stops polling. The constructor has waited for the
        /// thread to create the context.
        /// </summary>
        public void Dispose()
        {
            if ( _appContext != null )
            {
                // This method triggers winFormsThread to exit, causing the background thread to cleanup and finish.
                // Another option is to use the DotNetCommons.Win32 Win32ApplicationContext.MarshalToMainThread instead
                // of the background thread - just syntactic sugar on same win32 function that helps stop the message loop.
                _appContext.ExitThread();
            }
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread; ExitThread is called from there.
        /// </summary>
        ~WpdDeviceDiscovery()
        {
            Dispose();
        }
        #endregion

    }
}
