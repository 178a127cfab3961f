/*
 * Combinable flags; DEFAULT is zero, and NONAME and NOOPEN may be ORed together.
 */
using System;

namespace Win32API.Headers
{
    [Flags]
    public enum STATFLAG
    {
        DEFAULT = 0,
        NONAME = 1,
        NOOPEN = 2
    }
}
