using System;
using System.Runtime.InteropServices;

namespace Gizmo.Shell
{
    /// <summary>
    /// TrayNotifyIcon with its strings as raw pointers, so an icon received from the shell can be
    /// handed back (SetPreference) without the marshaller copying or freeing its strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TrayNotifyIconComMarshallable
    {
        public IntPtr pszExeName;
        public IntPtr pszTip;
        public IntPtr hIcon;
        public IntPtr hWnd;
        public TrayNotifyIconPreference kPreference;
        public uint uID;
        public Guid guidItem;
    }
}
