/*
 * Elevation kinds numbered from 1, so Full is 2 and Limited is 3.
 */
namespace Win32API.Headers
{
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited,
    }
}
