namespace Win32API.Headers
{
    /// <summary>
    /// The STRECHMODE enumeration type contains values that specify how the original picture image color will be stretched into the additional color
    /// </summary>
    public enum STRECHMODE
    {
        /// <summary>
        /// MAXSTRETCHBLTMODE shares the value 4 with HALFTONE and marks the highest mode, not a
        /// separate one.
        /// </summary>
        BLACKONWHITE = 1,
        WHITEONBLACK = 2,
        COLORONCOLOR = 3,
        HALFTONE = 4,
        MAXSTRETCHBLTMODE = HALFTONE
    }
}
