/*
 * Native callback signature for window event hooks; keep the delegate referenced for as long as
 * native code may still call it.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto, SetLastError = true)]
    public delegate void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);
}
