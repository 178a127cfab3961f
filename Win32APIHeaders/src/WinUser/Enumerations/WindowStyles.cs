using System;

namespace Win32API.Headers.WinUser.Enumerations
{
    [Flags]
    public enum WindowStyles : uint
    {
        WS_CHILD = 0x40000000,
        WS_POPUP = 0x80000000
    }
}
