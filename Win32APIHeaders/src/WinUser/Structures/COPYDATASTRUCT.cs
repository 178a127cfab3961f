using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers.WinUser.Structures
{
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public uint cbData;
        public IntPtr lpData;
    }
}
