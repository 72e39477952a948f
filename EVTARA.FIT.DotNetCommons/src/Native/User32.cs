/*
 * Declares user32 functions for finding windows, reading their text and rectangles, re-parenting,
 * showing them and posting to them, along with the structures these functions fill. EnumWindows
 * and EnumChildWindows call an EnumWindowsProc once per window, and GetDlgCtrlID returns the
 * control IDs that CommonDialogChildID lists.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// user32 window functions and structures.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Called once per window by EnumWindows/EnumChildWindows; return false to stop.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        /// <summary>
        /// Values passed as nCmdShow to ShowWindow; they match the SW_* constants.
        /// </summary>
        public enum ShowWindowCommands
        {
            Hide = 0,
            ShowNormal = 1,
            ShowMinimized = 2,
            ShowMaximized = 3,
            ShowNoActivate = 4,
            Show = 5,
            Minimize = 6,
            ShowMinNoActive = 7,
            ShowNA = 8,
            Restore = 9,
            ShowDefault = 10,
            ForceMinimize = 11
        }

        /// <summary>
        /// A window rectangle in native layout; converts to a Rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Right and Bottom lie just past the rectangle, so Left 10 and Right 110 give Width
            /// 100.
            /// </summary>
            public int Width
            {
                get { return Right - Left; }
            }

            public int Height
            {
                get { return Bottom - Top; }
            }

            /// <summary>
            /// Lets a RECT be used where a Rectangle is expected; Rectangle.FromLTRB takes the same
            /// edges, so Width and Height carry over unchanged.
            /// </summary>
            public static implicit operator Rectangle(RECT rect)
            {
                return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
        }

        /// <summary>
        /// The structure a WM_WINDOWPOSCHANGING/WM_WINDOWPOSCHANGED message points to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            /// <summary>
            /// cx and cy are the width and height; flags holds WINDOWPOSFLAGS bits.
            /// </summary>
            public int cx;
            public int cy;
            public uint flags;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// nMaxCount counts the terminating null, so the buffer needs GetWindowTextLength plus one
        /// characters or the last character is cut off.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Client coordinates, so Left and Top are 0 and Right and Bottom give the client size.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Screen coordinates of the whole window, frame included.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Returns the previous parent, or IntPtr.Zero on failure.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Returns whether the window was visible before the call, not whether the call worked.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow);

        [DllImport("user32.dll")]
        public static extern int GetDlgCtrlID(IntPtr hwndCtl);
    }
}
