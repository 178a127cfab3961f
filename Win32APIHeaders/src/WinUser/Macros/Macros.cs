using System;

namespace Win32API.Headers.WinUser.Macros
{
    /// <summary>
    /// MAKEWPARAM and MAKELPARAM: the low words of both values packed into one unsigned 32-bit
    /// value, zero-extended to the pointer size.
    /// </summary>
    public static class Macros
    {
        public static IntPtr MakeWParam(int low, int high)
        {
            return new IntPtr((long)MakeLong(low, high));
        }

        public static IntPtr MakeLParam(int low, int high)
        {
            return new IntPtr((long)MakeLong(low, high));
        }

        static uint MakeLong(int low, int high)
        {
            return (uint)(low & 0xFFFF) | ((uint)(high & 0xFFFF) << 16);
        }
    }
}
