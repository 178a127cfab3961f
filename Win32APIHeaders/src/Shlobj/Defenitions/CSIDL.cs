namespace Win32API.Headers.Shlobj.Defenitions
{
    public enum CSIDL
    {
        CSIDL_DESKTOP = 0x0000,
        CSIDL_CONTROLS = 0x0003,
        CSIDL_BITBUCKET = 0x000A,
        CSIDL_DRIVES = 0x0011
    }
}
