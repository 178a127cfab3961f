namespace Win32API.Headers.Shell32.Enumerations
{
    /// <summary>
    /// The dwData of the WM_COPYDATA messages the shell functions send to the taskbar window.
    /// </summary>
    public enum TRAY_MESSAGE
    {
        TMSG_APPBAR = 0,                // SHAppBarMessage
        TMSG_IDENTIFY = 1,              // Shell_NotifyIcon
        TMSG_INPROC = 2,                // load an in-process tray object
        TMSG_NOTIFYICONIDENTIFIER = 3   // Shell_NotifyIconGetRect
    }
}
