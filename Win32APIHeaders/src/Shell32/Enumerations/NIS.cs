namespace Win32API.Headers.Shell32.Enumerations
{
    /// <summary>The contents describes the state of the notification area icon</summary>
    public enum NIS
    {
        /// <summary>
        /// Each state is its own bit.
        /// </summary>
        NIS_HIDDEN = 0x00000001,
        NIS_SHAREDICON = 0x00000002
    }
}
