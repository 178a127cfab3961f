/*
 * Shell hook registration codes 0 to 3, each a single choice rather than combinable bits.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum RSH
    {
        RSH_DEREGISTER = 0x00000000,
        RSH_REGISTER = 0x00000001,
        RSH_REGISTER_PROGMAN = 0x00000002,
        RSH_REGISTER_TASKMAN = 0x00000003
    }
}
