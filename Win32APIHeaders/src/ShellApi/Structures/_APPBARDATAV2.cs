using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// APPBARDATA as SHAppBarMessage sends it to the tray: 32-bit handle, 64-bit lParam, so the
    /// layout is the same for 32-bit and 64-bit senders.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _APPBARDATAV2
    {
        public uint cbSize;
        public uint hWnd;
        public uint uCallbackMessage;
        public uint uEdge;
        public RECT rc;
        public long lParam;
    }
}
