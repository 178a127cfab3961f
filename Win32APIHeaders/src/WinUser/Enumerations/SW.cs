namespace Win32API.Headers.WinUser.Enumerations
{
    /// <summary>
    /// ShowWindow commands.
    /// </summary>
    public enum SW
    {
        SW_HIDE = 0,
        SW_SHOW = 5
    }
}
