/*
 * Declares the managed side of a COM tray-notification interface and the data it uses, with the
 * struct's string fields marshalled as wide-character string pointers. A caller registers an
 * INotificationCB callback, keeps the cookie written back, and passes that same cookie to
 * UnregisterCallback. Every method returns an int result.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Gizmo.Shell
{
    public enum TrayNotifyIconEventType
    {
        Add,
        Modify,
        Delete,
        SetFocus,
        SetVersion
    }

    public enum TrayNotifyIconPreference
    {
        WhenActive,
        Never,
        Always
    }
    public struct TrayNotifyIcon
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszExeName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszTip;
        public IntPtr hIcon;
        public IntPtr	hWnd;
        public TrayNotifyIconPreference kPreference;
        public uint uID;
        public Guid guidItem;
    }

    /// <summary>
    /// ComImport with InterfaceIsIUnknown maps members to native vtable slots in declaration order,
    /// so reordering or inserting methods makes calls land on the wrong native method.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D133CE13-3537-48BA-93A7-AFCD5D2053B4")]
    public interface ITrayNotifyWin8
    {
        /// <summary>
        /// The value written to cookie is the one later passed to UnregisterCallback.
        /// </summary>
        int RegisterCallback
        (
            [MarshalAs(UnmanagedType.Interface)] INotificationCB callback, ref ulong cookie
        );

        int UnregisterCallback(
            ulong cookie
        );

        int SetPreference([In]
        
        ref TrayNotifyIconComMarshallable icon);

        int EnableAutoTray(bool enable);
        int DoAction(bool b);
    }
}
