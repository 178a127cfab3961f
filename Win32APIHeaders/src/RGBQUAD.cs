using System.Runtime.InteropServices;

// DO NOT RENAME NAMESPACE, OTHERWISE IT WILL BREAK STUFF.
namespace Win32API.Headers
{
    /// <summary>
    /// The RGBQUAD structure describes a color consisting of relative intensities of
    /// red, green, and blue. The bmiColors member of the BITMAPINFO structure consists
    /// of an array of RGBQUAD structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RGBQUAD
    {
        /// <summary>
        /// The byte order is blue, green, red, reserved, not red first; reordering these fields
        /// would swap the colour channels read from native memory.
        /// </summary>
        internal byte rgbBlue;
        internal byte rgbGreen;
        internal byte rgbRed;
        internal byte rgbReserved;
    }

}
