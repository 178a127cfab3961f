using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum SFGAO : uint
    {
        SFGAO_HIDDEN = 0x00080000
    }
}
