namespace Win32API.Headers.Shell32.Enumerations
{
    // When sizing, use the difference between the pointer position and the appropriate side
    // as the size
    public enum ABE : uint
    {
        /// <summary>
        /// Edges are numbered values, not flags, so only one edge applies at a time.
        /// </summary>
        ABE_BOTTOM = +3,
        ABE_LEFT = +0,
        ABE_RIGHT = +2,
        ABE_TOP = +1
    }
}
