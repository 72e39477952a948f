/*
 * Wraps a Win32 window in one of two ways: it creates its own hidden, zero-size window off screen,
 * or it starts with no handle and is attached to an existing window later with AssignHandle. Each
 * message goes to the window's normal handling first and then to an optional callback. Dispose
 * destroys the window only if this object created it, and otherwise just detaches.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons.Native
{
    public class NativeWindowImpl : NativeWindow, IDisposable
    {
        private bool m_disposed;
        /// <summary>
        /// Holds the handle the constructor created, or zero; Dispose compares it with the current
        /// handle.
        /// </summary>
        private IntPtr m_initialHandle;

        public NativeWindowImpl(bool createHandle, string windowText)
        {
            if (createHandle)
            {
                CreateParams param = new CreateParams
                {
                    X = -32000,
                    Y = -32000,
                    Width = 0,
                    Height = 0
                };
                if (windowText == null)
                {
                    // A null title is replaced by a new GUID string, so each created window gets a
                    // unique caption.
                    param.Caption = Guid.NewGuid().ToString();
                }
                else
                {
                    param.Caption = windowText;
                }
                base.CreateHandle(param);
                this.m_initialHandle = base.Handle;
            }
            else
            {
                this.m_initialHandle = IntPtr.Zero;
            }
        }

        public NativeWindowImpl(bool createHandle)
            : this(createHandle, null)
        {
        }

        public NativeWindowImpl()
            : this(true, null)
        {
        }

        public void Dispose()
        {
            if (!this.m_disposed)
            {
                // A window attached later belongs to another owner, so it is only detached and
                // never destroyed here.
                if (this.m_initialHandle == base.Handle)
                {
                    base.DestroyHandle();
                }
                else
                {
                    base.ReleaseHandle();
                }
                this.m_disposed = true;
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The callback sees each message only after the default handling has run.
            if (WndProcCallback != null)
            {
                WndProcCallback(ref m);
            }
        }

        public WndProc WndProcCallback
        {
            get;
            set;
        }
    }
}
