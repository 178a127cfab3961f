namespace Win32API
{
    /// <summary>
    /// SHGetFileInfo flags (shellapi.h).
    /// </summary>
    public static class Win32
    {
        public const uint SHGFI_PIDL = 0x000000008;
        public const uint SHGFI_DISPLAYNAME = 0x000000200;
        public const uint SHGFI_TYPENAME = 0x000000400;
        public const uint SHGFI_ATTRIBUTES = 0x000000800;
        public const uint SHGFI_SYSICONINDEX = 0x000004000;
    }
}
