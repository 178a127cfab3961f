using System;

namespace Win32API.Headers.WinUser.Enumerations
{
    [Flags]
    public enum ClassStyles : uint
    {
        CS_DBLCLKS = 0x0008
    }
}
