/*
 * Smart card reader state record; the reader name marshals as a string pointer and 36 ATR bytes
 * sit inline, with cbAtr giving how many of them hold data.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SCARD_READERSTATE
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string szReader;
        public IntPtr pvUserData;
        public int dwCurrentState;
        public int dwEventState;
        public int cbAtr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }
}
