/*
 * Native window procedure signature; the delegate must stay referenced while it is registered with
 * native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto, SetLastError = true)]
    public delegate IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
}
