namespace Win32API.Headers.WinUser.Enumerations
{
    public enum WM
    {
        WM_CREATE = 0x0001,
        WM_CLOSE = 0x0010,
        WM_COPYDATA = 0x004A
    }
}
