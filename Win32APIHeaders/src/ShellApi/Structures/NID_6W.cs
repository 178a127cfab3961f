using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// NOTIFYICONDATAW up to guidItem (NOTIFYICONDATAW_V3_SIZE, 952 bytes) with 32-bit handles, as
    /// the tray receives it from 32-bit and 64-bit senders alike.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NID_6W
    {
        public uint cbSize;
        public uint hwnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public uint hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szTip;
        public uint dwState;
        public uint dwStateMask;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szInfo;
        public uint uTimeoutOrVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szInfoTitle;
        public uint dwInfoFlags;
        public Guid guidItem;
    }
}
