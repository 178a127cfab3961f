namespace Win32API.Headers
{
    public enum XTYP : uint
    {
        /// <summary>
        /// Indicates an XTYP_ERROR transaction.
        /// </summary>
        XTYP_ERROR = (0x0000 | (uint)XCLAS.XCLASS_NOTIFICATION | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_ADVDATA transaction.
        /// </summary>
        XTYP_ADVDATA = (0x0010 | (uint)XCLAS.XCLASS_FLAGS),

        /// <summary>
        /// Indicates an XTYP_ADVREQ transaction.
        /// </summary>
        XTYP_ADVREQ = (0x0020 | (uint)XCLAS.XCLASS_DATA | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        // Indicates an XTYP_ADVSTART transaction.
        /// </summary>
        XTYP_ADVSTART = (0x0030 | (uint)XCLAS.XCLASS_BOOL),

        /// <summary>
        /// Indicates an XTYP_ADVSTOP transaction.
        /// </summary>
        XTYP_ADVSTOP = (0x0040 | (uint)XCLAS.XCLASS_NOTIFICATION),

        /// <summary>
        /// Indicates an XTYP_EXECUTE transaction.
        /// </summary>
        XTYP_EXECUTE = (0x0050 | (uint)XCLAS.XCLASS_FLAGS),

        /// <summary>
        /// Indicates an XTYP_CONNECT transaction.
        /// </summary>
        XTYP_CONNECT = (0x0060 | (uint)XCLAS.XCLASS_BOOL | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_CONNECT_CONFIRM transaction.
        /// </summary>
        XTYP_CONNECT_CONFIRM = (0x0070 | (uint)XCLAS.XCLASS_NOTIFICATION | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_XACT_COMPLETE transaction.
        /// </summary>
        XTYP_XACT_COMPLETE = (0x0080 | (uint)XCLAS.XCLASS_NOTIFICATION),

        /// <summary>
        /// Indicates an XTYP_POKE transaction.
        /// </summary>
        XTYP_POKE = (0x0090 | (uint)XCLAS.XCLASS_FLAGS),

        /// <summary>
        /// Indicates an XTYP_REGISTER transaction.
        /// </summary>
        XTYP_REGISTER = (0x00A0 | (uint)XCLAS.XCLASS_NOTIFICATION | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_REQUEST transaction.
        /// </summary>
        XTYP_REQUEST = (0x00B0 | (uint)XCLAS.XCLASS_DATA),

        /// <summary>
        /// Indicates an XTYP_DISCONNECT transaction.
        /// </summary>
        XTYP_DISCONNECT = (0x00C0 | (uint)XCLAS.XCLASS_NOTIFICATION | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_UNREGISTER transaction.
        /// </summary>
        XTYP_UNREGISTER = (0x00D0 | (uint)XCLAS.XCLASS_NOTIFICATION | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Indicates an XTYP_WILDCONNECT transaction.
        /// </summary>
        XTYP_WILDCONNECT = (0x00E0 | (uint)XCLAS.XCLASS_DATA | (uint)XTYPF.XTYPF_NOBLOCK),

        /// <summary>
        /// Mask to use to remove transaction class information. This is to be used to determine
        /// the transaction type by itself. The transaction types XTYP_MASK, XTYP_SHIFT, and
        /// XCLASS_MASK are terms defined in DDEML to allow applications to break an XTYP_xxx
        /// value into its component XCLASS_xxx and XTYP_xxxf values.
        /// </summary>
        XTYP_MASK = 0x00F0,

        /// <summary>
        /// Number of bits to shift right by when converting an XTYP to an index. This number
        /// will work with any XTYP value.
        /// </summary>
        XTYP_SHIFT = 4
    }
}
