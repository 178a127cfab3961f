using System;

namespace Win32API.Com.Shell32
{
    [Flags]
    public enum QITIPF : uint
    {
        QITIPF_DEFAULT = 0x00000000,
        QITIPF_USESLOWTIP = 0x00000008
    }
}
