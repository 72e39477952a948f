using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons.Native
{
    // Use this control in place of a standard SaveFileDialog when you need
    // to add custom controls at the bottom of the save file dialog. The
    // control is resized to the dialog's width and placed inside the dialog
    // when it is shown.
    public class CustomizableSaveFileDialog : UserControl
    {
        // Message that makes a button behave as if it had been clicked.
        private const uint BM_CLICK = 0xF5;

        private NativeWindowImpl _nativeWindow;
        bool _dialogShown = false;
        bool _sizeAdjusted = false;

        // The base dialog we're building on top of.
        protected SaveFileDialog _dialog;
        // Handle to the OK button.
        protected IntPtr _okayBtnHandle = IntPtr.Zero;
        // Handle to the Cancel button.
        protected IntPtr _cancelBtnHandle = IntPtr.Zero;
        // Handle to the file name combo box.
        protected IntPtr _fileNameCmbBxHandle = IntPtr.Zero;

        // Rectangle describing the client region of the dialog whose position has
        // been adjusted to account for our control.
        private Rectangle _clientRect;
        // Coordinate of the right-hand edge of the file name combo box.
        private int _fileNameRightEdge;

        private System.ComponentModel.IContainer components;

        public event EventHandler<EventArgs<Rectangle>> DialogClientRectChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public CustomizableSaveFileDialog()
        {
            InitializeComponent();
        }

        public CustomizableSaveFileDialog(SaveFileDialog dialog)
            : this()
        {
            _dialog = dialog;
        }

        /// <summary>
        /// The actual underlying dialog this control is modifying.
        /// </summary>
        public SaveFileDialog ActualDialog
        {
            get { return _dialog; }
        }

        /// <summary>
        /// Get the handle to the OK button of the dialog.
        /// </summary>
        public IntPtr OkayBtnHandle
        {
            get { return _okayBtnHandle; }
        }

        /// <summary>
        /// Get the handle to the Cancel button of the dialog.
        /// </summary>
        public IntPtr CancelBtnHandle
        {
            get { return _cancelBtnHandle; }
        }

        /// <summary>
        /// Get the handle to the combo box where the user types the file name.
        /// </summary>
        public IntPtr FileNameCmbBxHandle
        {
            get { return _fileNameCmbBxHandle; }
        }

        /// <summary>
        /// Set this to true to hide the OK button.
        /// </summary>
        public bool HideOkayBtn
        {
            set;
            get;
        }

        /// <summary>
        /// Set this to true to hide the Cancel button.
        /// </summary>
        public bool HideCancelBtn
        {
            set;
            get;
        }

        /// <summary>
        /// Get a Rectangle describing the client region of the dialog, where the
        /// user can place controls.
        /// </summary>
        public Rectangle DialogClientRect
        {
            get { return _clientRect; }
            private set {
                Rectangle rect = value;
                if (rect != _clientRect)
                {
                    _clientRect = rect;
                    if (DialogClientRectChanged != null)
                    {
                        DialogClientRectChanged(this, new EventArgs<Rectangle>(_clientRect));
                    }
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("DialogClientRect"));
                    }
                }
            }
        }

        /// <summary>
        /// Get the x-coordinate of the right-hand edge of the combo box
        /// where the user enters the file name, relative to the dialog's client area.
        /// </summary>
        public int FileNameRightEdge
        {
            get { return _fileNameRightEdge; }
            private set {
                if (_fileNameRightEdge != value)
                {
                    _fileNameRightEdge = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("FileNameRightEdge"));
                    }
                }
            }
        }

        /// <summary>
        /// Show the save file dialog modally. You may use this in place of the standard
        /// SaveFileDialog.ShowDialog() method. Note that if your dialog has an owner window
        /// you MUST call ShowDialog(IntPtr hwnd) instead.
        /// </summary>
        /// <returns>DialogResult indicating what the user did to close the dialog.</returns>
        public virtual DialogResult ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        /// <summary>
        /// Show the save file dialog modally. You should use this overload of
        /// the method if your dialog has an owner window. Use the overload that
        /// doesn't take an IntPtr if you don't have an owner window.
        /// </summary>
        /// <param name="owner">Optional window handle to set as the dialog's owner window.</param>
        /// <returns>DialogResult indicating what the user did to close the dialog.</returns>
        public virtual DialogResult ShowDialog(IntPtr owner)
        {
            if (_dialog == null)
            {
                _dialog = new SaveFileDialog();
            }
            // Turns off the Vista-style dialog so the classic dialog, whose window messages and
            // child control IDs this class hooks, is shown instead.
            _dialog.AutoUpgradeEnabled = false;
            // Each showing is a new native dialog: it is enlarged and its children looked up afresh.
            _dialogShown = false;
            _sizeAdjusted = false;
            _fileNameCmbBxHandle = IntPtr.Zero;
            // The grabber must exist before ShowDialog blocks, because the dialog handle is only
            // reported when its hidden form loses activation to the dialog.
            ModalDialogHandleGrabber grabber = new ModalDialogHandleGrabber();
            grabber.HandleGrabbed += grabber_HandleGrabbed;
            var window = new Win32WindowImpl(owner);
            DialogResult result;
            if(owner != IntPtr.Zero)
            {
                result = _dialog.ShowDialog(window);
            }
            else
            {
                result = _dialog.ShowDialog();
            }
            // Runs only after the modal dialog has closed; it closes the hidden form so it cannot
            // report another window later.
            grabber.Dispose();
            return result;
        }

        private void grabber_HandleGrabbed(IntPtr h)
        {
            // Once we figure out what the handle to the underlying Win32 dialog is,
            // we create a NativeWindow that hooks into that handle's WndProc.
            _nativeWindow = new NativeWindowImpl(false);
            _nativeWindow.AssignHandle(h);

            // Set after AssignHandle, so any messages that arrive before this line pass through
            // with no callback.
            _nativeWindow.WndProcCallback = new WndProc(DialogWndProc);
        }

        /// <summary>
        /// Call this method to "click" the OK button of the save file dialog
        /// programmatically. NOTE: This can be called safely from any thread.
        /// </summary>
        public void DoOkayClick()
        {
            if (_okayBtnHandle != IntPtr.Zero)
            {
                User32.PostMessage(_okayBtnHandle, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Call this method to "click" the Cancel button of the save file dialog
        /// programmatically. NOTE: This can be called safely from any thread.
        /// </summary>
        public void DoCancelClick()
        {
            if (_cancelBtnHandle != IntPtr.Zero)
            {
                User32.PostMessage(_cancelBtnHandle, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void DialogWndProc(ref System.Windows.Forms.Message m)
        {
            User32.RECT borderRect;
            User32.RECT clientRect;
            User32.RECT filenameRect;
            switch ((WindowMessage)m.Msg)
            {
                case WindowMessage.SHOWWINDOW:
                    _dialogShown = true;
                    User32.GetClientRect(_nativeWindow.Handle, out clientRect);
                    // Anchors the control to the bottom of the client area, into the extra height
                    // that was added on the first resize.
                    this.Location = new Point(0, clientRect.Height - this.Height);
                    // Reparents this control into the native dialog, so Location is measured in
                    // the dialog's client coordinates.
                    User32.SetParent(Handle, _nativeWindow.Handle);
                    this.Width = clientRect.Width;

                    // Child handles are only looked up here, so the button handles stay zero, and
                    // the click and hide calls do nothing, until the dialog has been shown.
                    User32.EnumChildWindows(_nativeWindow.Handle, EnumWindowsCallback, IntPtr.Zero);
                    if(HideOkayBtn && _okayBtnHandle != IntPtr.Zero)
                    {
                        User32.ShowWindow(_okayBtnHandle, User32.ShowWindowCommands.Hide);
                    }
                    if(HideCancelBtn && _cancelBtnHandle != IntPtr.Zero)
                    {
                        User32.ShowWindow(_cancelBtnHandle, User32.ShowWindowCommands.Hide);
                    }

                    DialogClientRect = clientRect;

                    User32.GetWindowRect(_nativeWindow.Handle, out borderRect);
                    User32.GetWindowRect(_fileNameCmbBxHandle, out filenameRect);
                    // Converts screen coordinates to client-relative ones by assuming the border
                    // is split equally on both sides. For example, with border left 100, window
                    // width 620 and client width 600: 100 + 10 = 110, so a right edge at 500 gives
                    // 390.
                    double tempFilenameRightEdge = filenameRect.Right - (borderRect.Left + (0.5 * (borderRect.Width - clientRect.Width)));
                    FileNameRightEdge = (int)tempFilenameRightEdge;
                    break;

                case WindowMessage.CLOSE:
                    // Unhooks from the dialog before it closes; this class never disposes the
                    // native window.
                    _nativeWindow.ReleaseHandle();
                    break;

                case WindowMessage.WINDOWPOSCHANGING:
                    // Resize the dialog so that we can fit our custom
                    // control at the bottom.
                    User32.WINDOWPOS wp = (User32.WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(User32.WINDOWPOS));
                    // If this event indicates the window is changing size, then we want to account for the
                    // additional space and location taken up by our custom control.
                    if (wp.flags > 0 && (wp.flags & (uint)WINDOWPOSFLAGS.NOSIZE) != (uint)WINDOWPOSFLAGS.NOSIZE)
                    {
                        User32.GetClientRect(_nativeWindow.Handle, out clientRect);
                        // Only the first size change of each showing is enlarged by this control's
                        // height, so the dialog grows just once rather than on every resize.
                        if (!_sizeAdjusted)
                        {
                            // This code executes only the first time we are called for this showing.
                            _sizeAdjusted = true;
                            wp.cy += this.Height;
                            // Writes the changed structure back into the message, so the system
                            // uses the taller height.
                            Marshal.StructureToPtr(wp, m.LParam, true);
                        }
                        else  // We only want to resize the custom control after the dialog has fully shown.
                            if (_dialogShown)
                        {
                            // Adjust our size to fit the dialog.
                            DialogClientRect = clientRect;

                            User32.GetWindowRect(_nativeWindow.Handle, out borderRect);
                            User32.GetWindowRect(_fileNameCmbBxHandle, out filenameRect);
                            double newFilenameRightEdge = filenameRect.Right - (borderRect.Left + (0.5 * (borderRect.Width - clientRect.Width)));
                            FileNameRightEdge = (int)newFilenameRightEdge;
                        }
                        // Runs on every size change after the first, including before the dialog
                        // is shown, so the control keeps the dialog's client width.
                        this.Width = clientRect.Width;
                    }
                    break;
            }
        }

        private bool EnumWindowsCallback(IntPtr hwnd, IntPtr lParam)
        {
            int CtrlID = User32.GetDlgCtrlID(hwnd);
            if (CtrlID == (int)CommonDialogChildID.OK)
            {
                _okayBtnHandle = hwnd;
            }
            else if (CtrlID == (int)CommonDialogChildID.Cancel)
            {
                _cancelBtnHandle = hwnd;
            }
            else if (CtrlID == (int)CommonDialogChildID.FileNameCmbBx && _fileNameCmbBxHandle == IntPtr.Zero)
            {
                _fileNameCmbBxHandle = hwnd;
            }
            // Returning true continues the enumeration through all child windows.
            return true;
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion

        private class Win32WindowImpl : IWin32Window
        {
            public Win32WindowImpl(IntPtr handle)
            {
                this.Handle = handle;
            }

            public IntPtr Handle
            {
                get;
                private set;
            }
        }
    }
}
