namespace Win32API.Headers
{
    /// <summary>
    /// The class occupies bits 12 to 15, so it can be OR-ed with a type in bits 4 to 7 without
    /// overlap.
    /// </summary>
    public enum XCLASS : uint
    {
        /// <summary>
        /// Mask for return type. For more information, see Wininet.h.
        /// </summary>
        XCLASS_MASK = 0x0000FC00,

        /// <summary>
        /// Indicates a synchronous transaction. The high-order word must contain HDATA_APPOWNED. If this flag
        /// is used, the function returns TRUE or FALSE as appropriate.
        /// </summary>
        XCLASS_BOOL = 0x00001000,

        /// <summary>
        /// Indicates that DdeClientTransaction should return a data handle for a synchronous transaction.
        /// If this flag is used, the function returns DNULL on error; otherwise, it returns a
        /// data handle.
        /// </summary>
        XCLASS_DATA = 0x00002000,

        /// <summary>
        /// Indicates that DdeClientTransaction should return the low-order word of the transaction's
        /// result code for a synchronous transaction. If this flag is used, the function returns
        /// FALSE on error; otherwise, it returns the result code of the transaction.
        /// </summary>
        XCLASS_FLAGS = 0x00004000,

        /// <summary>
        /// Indicates that no data is associated with this transaction. If this flag is used, the
        /// function returns TRUE or FALSE as appropriate.
        /// </summary>
        XCLASS_NOTIFICATION = 0x00008000,
    }
}
