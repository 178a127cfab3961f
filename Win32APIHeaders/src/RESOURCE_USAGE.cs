/*
 * Network resource usage bits that can be ORed together.
 */
namespace Win32API.Headers
{
    public enum RESOURCE_USAGE : uint
    {
        RESOURCEUSAGE_CONNECTABLE = 0x00000001,
        RESOURCEUSAGE_CONTAINER = 0x00000002,
        RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
        RESOURCEUSAGE_SIBLING = 0x00000008,
        RESOURCEUSAGE_ATTACHED = 0x00000010,
        /// <summary>
        /// 0x13 is CONNECTABLE (0x1), CONTAINER (0x2) and ATTACHED (0x10) combined.
        /// </summary>
        RESOURCEUSAGE_ALL = 0x00000013
    }
}
