using System;
using System.Drawing;
using Win32API.Headers.WinUser.Enumerations;
using Win32API.Modules;

namespace Win32API.Helpers
{
    /// <summary>
    /// Window placement by handle. Each call returns whether SetWindowPos succeeded.
    /// </summary>
    public static class WindowHelper
    {
        static readonly IntPtr HWND_TOP = IntPtr.Zero;
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        const uint KeepPlace = (uint)(SWP.SWP_NOMOVE | SWP.SWP_NOSIZE | SWP.SWP_NOACTIVATE);

        public static bool FitToBounds(IntPtr hwnd, Rectangle bounds)
        {
            return User32.SetWindowPos(hwnd, IntPtr.Zero, bounds.X, bounds.Y, bounds.Width, bounds.Height, (uint)(SWP.SWP_NOZORDER | SWP.SWP_NOACTIVATE));
        }

        public static bool MakeTopMost(IntPtr hwnd)
        {
            return User32.SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, KeepPlace);
        }

        /// <summary>
        /// Raises the window to the top of its z-order band and asks for the foreground.
        /// </summary>
        public static bool BringInFront(IntPtr hwnd)
        {
            bool placed = User32.SetWindowPos(hwnd, HWND_TOP, 0, 0, 0, 0, (uint)(SWP.SWP_NOMOVE | SWP.SWP_NOSIZE));
            User32.SetForegroundWindow(hwnd);
            return placed;
        }

        /// <summary>
        /// Places the window after insertAfter in the z-order (SetWindowPos' hWndInsertAfter, so
        /// HWND_TOP 0, HWND_BOTTOM 1, HWND_TOPMOST -1 and HWND_NOTOPMOST -2 are taken too).
        /// </summary>
        public static bool BringInFrontOf(IntPtr hwnd, IntPtr insertAfter)
        {
            return User32.SetWindowPos(hwnd, insertAfter, 0, 0, 0, 0, KeepPlace);
        }
    }
}
