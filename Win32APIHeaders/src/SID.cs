using System;
using System.Runtime.InteropServices;

// DO NOT RENAME NAMESPACE, OTHERWISE IT WILL BREAK STUFF.
namespace Win32API.Headers
{
    /// <summary>
    /// Only the fixed header is declared; the sub-authorities counted by SubAuthorityCount follow
    /// it in memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SID
    {
        public Byte Revision;
        public Byte SubAuthorityCount;
        public SID_IDENTIFIER_AUTHORITY IdentifierAuthority;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SID_IDENTIFIER_AUTHORITY
    {
        /// <summary>
        /// The fixed buffer needs an unsafe context and keeps the six bytes inline.
        /// </summary>
        public fixed byte Value[6];
    }
}
