using System.Runtime.InteropServices;

// DO NOT RENAME NAMESPACE, OTHERWISE IT WILL BREAK STUFF.
namespace Win32API.Headers
{
    /// <summary>
    /// Fields stay in this order as four 32-bit edges, since native code reads the rectangle by
    /// position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
