using System;
using System.Runtime.InteropServices;

namespace Win32API.Modules
{
    public static class ComCtl32
    {
        const string DLL = "comctl32.dll";

        [DllImport(DLL)]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, uint flags);

        [DllImport(DLL)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ImageList_Destroy(IntPtr himl);
    }
}
