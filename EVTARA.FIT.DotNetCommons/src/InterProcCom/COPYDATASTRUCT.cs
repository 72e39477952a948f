using System;
using System.Runtime.InteropServices;

namespace InterProcCom
{
    /// <summary>
    /// A small class that holds the argument structure to send via windows messages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct COPYDATASTRUCT
    {
        /// <summary>
        /// The field order and sequential layout must match the native COPYDATASTRUCT used with
        /// WM_COPYDATA.
        /// </summary>
        public IntPtr dwData;
        /// <summary>
        /// Byte count of the block at lpData.
        /// </summary>
        public int cbData;
        public IntPtr lpData;
    }
}
