/*
 * Modifier bits below 0x10, so they never overlap XTYP's type nibble; for example, XTYP_CONNECT
 * becomes 0x1062.
 */
namespace Win32API.Headers
{
    public enum XTYPF : uint
    {
        XTYPF_NOBLOCK = 0x0002,
        XTYPF_NODATA = 0x0004,
        XTYPF_ACKREQ = 0x0008,
    }
}
