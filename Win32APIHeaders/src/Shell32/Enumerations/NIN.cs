/*
 * Notification icon callback message codes starting at 0x400, matching the WM_USER offsets noted
 * below.
 */
using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum NIN : uint
    {
        NIN_SELECT = 0x00000400,
        NINF_KEY = 0x00000001,
        /// <summary>
        /// NINF_KEY marks a keyboard selection: 0x400 | 0x1 gives 0x401.
        /// </summary>
        NIN_KEYSELECT = NIN_SELECT | NINF_KEY,
        NIN_BALLOONSHOW = 0x00000402,
        NIN_BALLOONHIDE = 0x00000403,
        NIN_BALLOONTIMEOUT = 0x00000404,    // WM_USER + 4
        NIN_BALLOONUSERCLICK = 0x00000405,  // WM_USER + 5
        NIN_POPUPOPEN = 0x00000406,         // WM_USER + 6
        NIN_POPUPCLOSE = 0x00000407         // WM_USER + 7
    }
}
