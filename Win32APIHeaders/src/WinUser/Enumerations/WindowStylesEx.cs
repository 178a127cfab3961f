using System;

namespace Win32API.Headers.WinUser.Enumerations
{
    [Flags]
    public enum WindowStylesEx : uint
    {
        WS_EX_TOOLWINDOW = 0x00000080
    }
}
