using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// SHAppBarMessage's WM_COPYDATA payload with a 32-bit shared memory handle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _APPBARMSGDATAV2
    {
        public _APPBARDATAV2 abd;
        public uint dwMessage;
        public int hSharedMemory;
        public int dwSourceProcessId;
    }
}
