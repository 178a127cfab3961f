using System.Runtime.InteropServices;
using Win32API.Headers.Shell32.Enumerations;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// APPBARDATA as it lies in the shared memory block SHAppBarMessage hands the tray: 32-bit handle,
    /// 64-bit lParam, the same layout for 32-bit and 64-bit senders (as _APPBARDATAV2).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        public uint cbSize;
        public uint hWnd;
        public uint uCallbackMessage;
        public ABE uEdge;
        public RECT rc;
        public long lParam;
    }
}
