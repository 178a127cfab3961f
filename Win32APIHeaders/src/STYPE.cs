namespace Win32API.Headers
{
    /// <remarks>
    /// The server that shares the resource founds the types
    /// as a bit set and sets the information in the SHI.
    /// Basically read-only for us.
    /// </remarks>
    public enum STYPE : uint
    {
        /// <summary>
        /// The low values are a type number, while TEMPORARY and SPECIAL are high bits OR-ed onto
        /// it; mask them off before comparing the base type.
        /// </summary>
        STYPE_DISKTREE = 0x00000000,                // Disk device
        STYPE_PRINTQ = 0x00000001,                // Print queue
        STYPE_DEVICE = 0x00000002,                // Communications device
        STYPE_IPC = 0x00000003,                // Interprocess communication share
        STYPE_TEMPORARY = 0x40000000,                // Lets us know it is a temporary share.
        /// <summary>
        /// Setting bit 31 requires the uint base type.
        /// </summary>
        STYPE_SPECIAL = 0x80000000                 // Special share types (like ADMIN$, IPC$, and C$
    }
}
