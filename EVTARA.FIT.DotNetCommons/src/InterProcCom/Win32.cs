/*
 * Declares the user32 calls for sending data to another process's window: a message number
 * registered by name, WM_COPYDATA sent with a timeout, and a post that returns at once.
 */
using System;
using System.Runtime.InteropServices;

namespace InterProcCom
{
    /// <summary>
    /// The user32 calls and message values ComNode uses to talk to other processes.
    /// </summary>
    static class Win32
    {
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Returns the same nonzero number for the same string in every process, or 0 on failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Overload for WM_COPYDATA; returns 0 when the call fails or times out.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}
