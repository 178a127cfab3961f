/*
 * Single-bit uint flags describing a process's startup parameters, combined with bitwise OR.
 */
using System;

namespace Win32API.Headers
{
    [Flags]
    public enum RtlUserProcessFlags : uint
    {
        /// <summary>
        /// Each member has its own bit, so a set can be tested with a mask; for example,
        /// CaseSensitive | OptInProcess is 0x00020080.
        /// </summary>
        ParamsNormalized = 0x00000001,

        ProfileUser = 0x00000002,
        ProfileKernel = 0x00000004,
        ProfileServer = 0x00000008,

        Reserve1Mb = 0x00000020,
        Reserve16Mb = 0x00000040,

        CaseSensitive = 0x00000080,
        DisableHeapDecommit = 0x00000100,
        DllRedirectionLocal = 0x00001000,
        AppManifestPresent = 0x00002000,
        ImageKeyMissing = 0x00004000,
        OptInProcess = 0x00020000
    }
}
