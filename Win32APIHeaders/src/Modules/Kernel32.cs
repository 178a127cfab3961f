using System;
using System.Runtime.InteropServices;

namespace Win32API.Modules
{
    public static class Kernel32
    {
        const string DLL = "kernel32.dll";

        [DllImport(DLL)]
        public static extern uint GetCurrentProcessId();

        [DllImport(DLL, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
