using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// The payload Shell_NotifyIconGetRect sends to the tray: a header with the request in
    /// dwMessage, then the NOTIFYICONIDENTIFIER fields with a 32-bit window handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NOTIFYICONIDENTIFIER
    {
        public uint dwMagic;
        public uint dwMessage;
        public uint cbSize;
        public uint dwPadding;
        public uint hWnd;
        public uint uID;
        public Guid guidItem;
    }
}
