namespace Win32API.Headers.Shell32.Enumerations
{
    /// <summary>
    /// The low byte holds one type code, and FLUSH and FLUSHNOWAIT are bits above it.
    /// </summary>
    public enum SHCNF : uint // UINT vs uint == the same.
    {
        /// <summary>
        /// dwItem1 and dwItem2 are the addresses of ITEMIDLIST structures that represent the item(s) affected
        /// by the change. Each ITEMIDLIST must be relative to the desktop folder.
        /// </summary>
        SHCNF_IDLIST = 0x0000,

        /// <summary>dwItem1 and dwItem2 are the addresses of null-terminated strings of maximum length MAX_PATH that contain the full path names of the items affected by the change.</summary>
        SHCNF_PATHA = 0x0001,

        /// <summary>dwItem1 and dwItem2 are the addresses of null-terminated strings that represent the friendly names the printer(s) affected by the change.</summary>
        SHCNF_PRINTERA = 0x0002,

        /// <summary>dwItem1 and dwItem2 are dword values.</summary>
        SHCNF_DWORD = 0x0003,

        /// <summary>dwItem1 and dwItem2 are the addresses of null-terminated strings of maximum length MAX_PATH that contain the full path names of the items affected by the change.</summary>
        SHCNF_PATHW = 0x0005,

        /// <summary>dwItem1 and dwItem2 are the addresses of null-terminated strings that represent the friendly names the printer(s) affected by the change.</summary>
        SHCNF_PRINTERW = 0x0006,

        /// <summary>The SHCNF_TYPE bitmask is a mask used internally by SHChangeNotify to retrieve the event type from the wParam parameter. Event handlers do not need to use this bitmask.</summary>
        SHCNF_TYPE = 0xFF,

        /// <summary>All events that have been posted by using SHChangeNotify but not yet delivered should be delivered before SHChangeNotify returns.</summary>
        SHCNF_FLUSH = 0x1000,

        /// <summary>All events that have been posted by using SHChangeNotify but not yet delivered should be delivered.</summary>
        SHCNF_FLUSHNOWAIT = 0x2000,

        /// <summary>
        /// The unsuffixed names map to the wide forms, so strings passed with them must be UTF-16.
        /// </summary>
        SHCNF_PATH = SHCNF_PATHW,
        SHCNF_PRINTER = SHCNF_PRINTERW
    }
}
