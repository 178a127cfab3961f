/*
 * Storage move-or-copy mode; a single value is chosen rather than bits combined.
 */
namespace Win32API.Headers
{
    public enum STGMOVE
    {
        MOVE = 0,
        COPY = 1,
        SHALLOWCOPY = 2
    }
}
