using System;
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    /// <summary>
    /// cb is declared as Int64, and abID is a single byte marking where the variable-length rest of
    /// the item begins.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHITEMID
    {
        public Int64 cb;

        // This need not be correct, since abID is just
        // the beginning of rest of the structure
        public byte abID;
    }
}
