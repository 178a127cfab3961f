using System.Runtime.InteropServices;

namespace Win32API.Headers.WinUser.Structures
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
