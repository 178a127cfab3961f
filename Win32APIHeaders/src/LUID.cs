using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    [StructLayout(LayoutKind.Sequential)]
    public struct LUID
    {
        public uint LowPart;
        public int HighPart;
    }
}
