/*
 * Native one-field record; a nonzero TokenIsElevated means the token is elevated.
 */
using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TOKEN_ELEVATION
    {
        public uint TokenIsElevated;
    }
}
