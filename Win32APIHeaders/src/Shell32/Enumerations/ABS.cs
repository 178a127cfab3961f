/*
 * App bar state bits; ABS_AUTOHIDEANDONTOP is both bits (0x3), and ABS_MANUAL is neither.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum ABS
    {
        ABS_MANUAL = 0,
        ABS_AUTOHIDE = +0x0000_0001,
        ABS_ALWAYSONTOP = +0x0000_0002,
        ABS_AUTOHIDEANDONTOP = ABS_AUTOHIDE | ABS_ALWAYSONTOP
    }
}
