using System;
using System.Runtime.InteropServices;

namespace Win32API.Com.Shell32
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00021500-0000-0000-C000-000000000046")]
    public interface IQueryInfo
    {
        /// <summary>
        /// The tip is allocated by the callee with CoTaskMemAlloc and freed by the marshaller.
        /// </summary>
        [PreserveSig]
        int GetInfoTip(QITIPF dwFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszTip);
    }
}
