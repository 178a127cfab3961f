using System;

namespace Win32API.Headers
{
    /// <summary>
    /// Callback of EnumWindows (WNDENUMPROC); returning false stops the enumeration.
    /// </summary>
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
}
