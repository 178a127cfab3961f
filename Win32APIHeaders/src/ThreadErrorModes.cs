/*
 * Error mode bits that can be ORed together; 32768 is bit 0x8000.
 */
namespace Win32API.Headers
{
    public enum ThreadErrorModes
    {
        DEFAULT = 0,
        SEM_FAILCRITICALERRORS = 1,
        SEM_NOGPFAULTERRORBOX = 2,
        SEM_NOOPENFILEERRORBOX = 32768
    }
}
