// Stand-in for the shared library's SharedFunctions (SharedLib.NativeAPI, outside library, not available):
// the hook through which the host program answers a request for a window's image (window handle, include the
// cursor) with the image's bytes.
namespace SharedLib.NativeAPI
{
    public static class SharedFunctions
    {
        public static event Func<nint, bool, byte[]> CaptureRequest;
    }
}
