using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// SHAppBarMessage's WM_COPYDATA payload with a 64-bit shared memory handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _APPBARMSGDATAV3
    {
        public _APPBARDATAV2 abd;
        public uint dwMessage;
        public uint dwPadding1;
        public IntPtr hSharedMemory;
        public int dwSourceProcessId;
        public uint dwPadding2;
    }
}
