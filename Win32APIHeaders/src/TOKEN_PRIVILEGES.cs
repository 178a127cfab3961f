/*
 * Token privilege record with room for exactly one LUID and attribute entry, so it fits a
 * PrivilegeCount of 1.
 */
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_PRIVILEGES
    {
        public uint PrivilegeCount;
        public LUID Luid;
        public uint Attributes;
    }
}
