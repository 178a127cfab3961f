/*
 * COM callback interface on IUnknown whose one Notify method takes an event number and a tray icon
 * by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Gizmo.Shell
{
    [ComImport, InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown), Guid("D782CCBA-AFB0-43F1-94DB-FDA3779EACCB")]
    public interface INotificationCB
    {
        [PreserveSig]
        void Notify([In] UInt64 nEvent, [In] ref TrayNotifyIcon icon);
    }
}
