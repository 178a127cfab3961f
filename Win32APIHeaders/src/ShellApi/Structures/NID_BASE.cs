using System.Runtime.InteropServices;

namespace Win32API.Headers.ShellApi.Structures
{
    /// <summary>
    /// The leading size field shared by every NOTIFYICONDATA layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NID_BASE
    {
        public uint cbSize;
    }
}
