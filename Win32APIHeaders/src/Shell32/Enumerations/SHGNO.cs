/*
 * Display-name flags; INFOLDER combines with the FOR* bits, so INFOLDER | FORPARSING is 0x8001.
 */
using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum SHGNO
    {
        NORMAL = 0x0,
        INFOLDER = 0x1,
        FOREDITING = 0x1000,
        FORADDRESSBAR = 0x4000,
        FORPARSING = 0x8000
    }
}
