using System;
using System.Runtime.InteropServices;
using System.Text;
using Win32API.Headers.Shell32.Enumerations;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Headers.Shlobj.Defenitions;

namespace Win32API.Modules
{
    public static class Shell32
    {
        const string DLL = "shell32.dll";

        /// <summary>
        /// Exported by ordinal only.
        /// </summary>
        [DllImport(DLL, EntryPoint = "#181", SetLastError = true)]
        public static extern int RegisterShellHook(IntPtr hwnd, RSH dwType);

        [DllImport(DLL)]
        public static extern void SHFlushSFCache();

        [DllImport(DLL)]
        public static extern int SHGetFolderLocation(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, uint dwReserved, out IntPtr ppidl);

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

        [DllImport(DLL)]
        public static extern int SHBindToParent(IntPtr pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv, ref IntPtr ppidlLast);

        [DllImport(DLL)]
        public static extern int SHGetDesktopFolder(out IntPtr ppshf);

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport(DLL)]
        public static extern int SHGetImageList(SHIL iImageList, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, ref IntPtr ppvObj);
    }
}
