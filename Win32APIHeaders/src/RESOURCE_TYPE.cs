/*
 * Network resource type codes; uint backing lets RESOURCETYPE_UNKNOWN hold 0xFFFFFFFF, which would
 * not fit in int.
 */
namespace Win32API.Headers
{
    public enum RESOURCE_TYPE : uint
    {
        RESOURCETYPE_ANY = 0x00000000,
        RESOURCETYPE_DISK = 0x00000001,
        RESOURCETYPE_PRINT = 0x00000002,
        RESOURCETYPE_RESERVED = 0x00000008,
        RESOURCETYPE_UNKNOWN = 0xFFFFFFFF
    }
}
