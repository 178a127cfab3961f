/*
 * Notification icon commands numbered 0 to 4; one is passed per call, and NIM_ADD is zero.
 */
using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum NIM
    {
        NIM_ADD = 0x00000000,
        NIM_MODIFY = 0x00000001,
        NIM_DELETE = 0x00000002,
        NIM_SETFOCUS = 0x00000003,
        NIM_SETVERSION = 0x00000004
    }
}
