using System;
using System.Runtime.InteropServices;

namespace Win32API.Modules
{
    public static class Shlwapi
    {
        const string DLL = "shlwapi.dll";

        // Fields, not constants: callers pass them by reference to COM methods.
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        public static Guid IID_IQueryInfo = new Guid("00021500-0000-0000-C000-000000000046");

        [DllImport(DLL, SetLastError = true)]
        public static extern IntPtr SHLockShared(IntPtr hData, int dwProcessId);

        [DllImport(DLL, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHUnlockShared(IntPtr pvData);
    }
}
