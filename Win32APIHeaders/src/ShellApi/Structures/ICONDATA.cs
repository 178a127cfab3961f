using System;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// One notify icon's data in managed form, filled from whichever NID_* layout the sender used.
    /// Handles travel as 32-bit values, as in the tray's wire format.
    /// </summary>
    public class ICONDATA
    {
        public uint cbSize;
        public uint hwnd;
        public uint uID;
        public uint uFlags;
        public uint uCallbackMessage;
        public uint hIcon;
        public string szTip;
        public uint dwState;
        public uint dwStateMask;
        public string szInfo;
        public uint uTimeoutOrVersion;
        public string szInfoTitle;
        public uint dwInfoFlags;
        public Guid guidItem;
        public uint hBalloonIcon;
    }
}
