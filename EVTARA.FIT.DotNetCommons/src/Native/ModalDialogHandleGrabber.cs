using System;
using System.Drawing;
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons.Native
{
    public class ModalDialogHandleGrabber : IDisposable
    {
        /// <summary>
        /// The hidden form that sees the WM_ACTIVATE message and reports the
        /// handle of the window that takes the activation.
        /// </summary>
        private MyForm form;

        /// <summary>
        /// Whether the handle has already been reported.
        /// </summary>
        private bool grabbed;

        /// <summary>
        /// Event that allows a listener to find out when the handle has been
        /// determined.
        /// </summary>
        public event Action<IntPtr> HandleGrabbed;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ModalDialogHandleGrabber()
        {
            form = new MyForm();
            form.HandleGrabbed += (IntPtr h) =>
            {
                // Only the first deactivation is reported; later activation changes, such as the
                // dialog opening its own windows, are ignored.
                if (HandleGrabbed != null && !grabbed)
                {
                    grabbed = true;
                    HandleGrabbed(h);
                }
            };
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.Manual;
            // Places the form off-screen so it can take focus, and then lose it to the dialog,
            // without being visible.
            form.Location = new Point(-32000, -32000);
            // Show activates the form, so the modal dialog that opens next causes a deactivation
            // whose LParam holds the dialog's handle.
            form.Show();
        }

        private class MyForm : Form
        {
            public event Action<IntPtr> HandleGrabbed;

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 6)  // WM_ACTIVATE
                {
                    // The low word of WParam is the activation state; zero means the form is being
                    // deactivated.
                    int activationState = (m.WParam.ToInt32()) & 0xFFFF;
                    // Ignores messages where the other window is this form itself.
                    if (m.LParam != this.Handle)
                    {
                        // When this form is deactivated, m.LParam is the handle of the
                        // window being activated, which is the modal dialog.
                        if (activationState == 0 && HandleGrabbed != null)
                        {
                            HandleGrabbed(m.LParam);
                        }
                    }
                }
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Closes the hidden form.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Close failures are swallowed so that disposing the grabber never throws out of
                // ShowDialog.
                form.Close();
            }
            catch { }
        }
    }
}
