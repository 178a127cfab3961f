using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    /// <summary>
    /// cb is the native two-byte size of the item, and abID is a single byte marking where the
    /// variable-length rest of the item begins.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHITEMID
    {
        public UInt16 cb;

        // This need not be correct, since abID is just
        // the beginning of rest of the structure
        public byte abID;
    }
}
