/*
 * Arrangement values in which several names share one number: ARW_LEFT and ARW_RIGHT are both 0,
 * and ARW_UP and ARW_DOWN are both 4.
 */
using System;

namespace Win32API.Headers.Shell32.Enumerations
{
    [Flags]
    public enum ARW
    {
        ARW_BOTTOMLEFT = 0,
        ARW_BOTTOMRIGHT = 1,
        ARW_TOPLEFT = 2,
        ARW_TOPRIGHT = 3,
        ARW_LEFT = ARW_BOTTOMLEFT,
        ARW_RIGHT = ARW_BOTTOMLEFT,
        ARW_UP = 4,
        ARW_DOWN = 4,
        ARW_HIDE = 8
    }
}
