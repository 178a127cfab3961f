/*
 * Transaction class bits, all inside XCLASS_MASK (0xFC00), which XTYP ORs with type codes.
 */
namespace Win32API.Headers
{
    public enum XCLAS : uint
    {
        XCLASS_MASK = 0x0000FC00,
        XCLASS_BOOL = 0x00001000,
        XCLASS_DATA = 0x00002000,
        XCLASS_FLAGS = 0x00004000,
        XCLASS_NOTIFICATION = 0x00008000,
    }
}
