namespace Win32API.Headers.Shell32.Enumerations
{
    public enum SHIL
    {
        /// <summary>
        /// Values are indices into the image lists, not flags.
        /// </summary>
        SHIL_LARGE = 0,     // normally 32x32
        SHIL_SMALL = 1,     // normally 16x16
        SHIL_EXTRALARGE = 2, // normally 48x48
        SHIL_SYSSMALL = 3,    // normally SHGetFileInfo(SHGFI_SMALLICON)
        SHIL_JUMBO = 4,    // normally 256x256
        /// <summary>
        /// SHIL_LAST equals SHIL_JUMBO, the last valid index.
        /// </summary>
        SHIL_LAST = SHIL_JUMBO
    }
}
