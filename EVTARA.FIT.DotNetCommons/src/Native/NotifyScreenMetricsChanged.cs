using System;
using System.Windows.Forms;
using EVTARA.FIT.DotNetCommons.Native;

namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// This class captures Windows Desktop events to allow notification for screen metrics changes (aka Desktop Work Area change)
    /// </summary>
    public static class NotifyScreenMetricsChanged
    {
        private static EventHandler _EventHandlers;
        private static NativeWindowImpl _NativeWindow;

        /// <summary>
        /// A change to the screen metrics (or work area) has occured. Subscribe to this event for notifications.
        /// </summary>
        public static event EventHandler WorkingAreaChanged
        {
            add
            {
                _EventHandlers += value;
                // A native window is created for the first subscriber and disposed when the last
                // handler is removed, so no window exists while nobody listens.
                if (_EventHandlers != null && _NativeWindow == null)
                {
                    _NativeWindow = new NativeWindowImpl(true);
                    _NativeWindow.WndProcCallback = MyWndProc;
                }
            }
            remove
            {   
                _EventHandlers -= value;
                if (_EventHandlers == null && _NativeWindow != null)
                {
                    _NativeWindow.WndProcCallback = null;
                    _NativeWindow.Dispose();
                    _NativeWindow = null;
                }
            }
        }

        /// <summary>
        /// WindowProc is turned on by subscribing to the <see cref="WorkingAreaChanged"/> event.
        /// </summary>
        /// <param name="msg">Parameter from WindowProc.</param>
        private static void MyWndProc(ref Message msg)
        {

            // Win32 values: WM_SETTINGCHANGE is 0x1A and SPI_SETWORKAREA is 0x2F. Other setting
            // changes are ignored.
            const int WM_SETTINGCHANGE = 26;
            const int SPI_SETWORKAREA = 47;
            if (msg.Msg == WM_SETTINGCHANGE)
            {
                if (msg.WParam.ToInt32() == SPI_SETWORKAREA)
                {
                    // The sender is the class's Type, since the event is static.
                    if (_EventHandlers != null)
                        _EventHandlers(typeof(NotifyScreenMetricsChanged), EventArgs.Empty);
                }
            }
        }

    }
}
