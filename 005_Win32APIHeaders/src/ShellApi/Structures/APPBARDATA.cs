using System;
using System.Runtime.InteropServices;
using Win32API.Headers.Shell32.Enumerations;

namespace Win32API.Headers.ShellApi.Structures
{
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public ABE uEdge;
        public RECT rc;
        public IntPtr lParam;
    }
}
