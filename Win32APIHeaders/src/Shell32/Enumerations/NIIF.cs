/*
 * Notification balloon icon options.
 */
using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum NIIF : uint
    {
        NIIF_NONE = 0x00000000,
        NIIF_INFO = 0x00000001,
        NIIF_WARNING = 0x00000002,
        NIIF_ERROR = 0x00000003,
        NIIF_USER = 0x00000004,
        /// <summary>
        /// The low four bits pick the icon, so value &amp; NIIF_ICON_MASK turns NIIF_WARNING |
        /// NIIF_NOSOUND (0x12) into 0x2.
        /// </summary>
        NIIF_ICON_MASK = 0x0000000F,
        NIIF_NOSOUND = 0x00000010
    }
}
