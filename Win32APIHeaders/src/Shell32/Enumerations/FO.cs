/*
 * Shell file operation codes 1 to 4; FO_DELETE (3) equals FO_MOVE | FO_COPY, so these are choices,
 * not flags.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum FO : uint
    {
        FO_MOVE = 0x0001,
        FO_COPY = 0x0002,
        FO_DELETE = 0x0003,
        FO_RENAME = 0x0004
    }
}
