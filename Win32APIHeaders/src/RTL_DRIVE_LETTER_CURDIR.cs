/*
 * Native layout of a drive-letter current-directory entry; the pointer-sized DosPath makes it 12
 * bytes on 32-bit and 16 on 64-bit.
 */
using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RTL_DRIVE_LETTER_CURDIR
    {
        public UInt16 Flags;
        public UInt16 Length;
        public UInt32 TimeStamp;
        public IntPtr DosPath;
    }
}
