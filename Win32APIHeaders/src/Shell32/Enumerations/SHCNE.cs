/*
 * Shell change notification event bits backed by long, so SHCNE_INTERRUPT at 0x80000000 stays
 * positive; an unchecked cast to int turns it negative.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
#pragma warning disable CA1069 // Enums values should not be duplicated
    public enum SHCNE : long
    {
        /// <summary>
        /// Sets every bit below SHCNE_INTERRUPT, so it covers every other event bit listed here.
        /// </summary>
        SHCNE_ALLEVENTS = 0x7FFF_FFFF,

        SHCNE_ASSOCCHANGED = 0x08000000, // Applications should reload associations

        SHCNE_ATTRIBUTES = 0x00000800,
        SHCNE_CREATE = 0x00000002,
        SHCNE_DELETE = 0x00000004,
        /// <summary>
        /// Union of RENAMEITEM, CREATE, DELETE, MKDIR, RMDIR, ATTRIBUTES, UPDATEDIR, UPDATEITEM and
        /// RENAMEFOLDER; it shares no bit with SHCNE_GLOBALEVENTS.
        /// </summary>
        SHCNE_DISKEVENTS = 0x0002381F,
        SHCNE_DRIVEADD = 0x00000100,
        SHCNE_DRIVEADDGUI = 0x00010000,
        SHCNE_DRIVEREMOVED = 0x00000080,
        SHCNE_EXTENDED_EVENT = 0x04000000,
        SHCNE_FREESPACE = 0x00040000,
        /// <summary>
        /// Union of ASSOCCHANGED, EXTENDED_EVENT, FREESPACE, DRIVEADDGUI, UPDATEIMAGE, DRIVEADD,
        /// DRIVEREMOVED, MEDIAINSERTED and MEDIAREMOVED.
        /// </summary>
        SHCNE_GLOBALEVENTS = 0x0C0581E0, // Events that dont match pidls
        SHCNE_INTERRUPT = 0x80000000,
        SHCNE_MEDIAINSERTED = 0x00000020,
        SHCNE_MEDIAREMOVED = 0x00000040,
        SHCNE_MKDIR = 0x00000008,
        SHCNE_NETSHARE = 0x00000200,
        SHCNE_NETUNSHARE = 0x00000400,
        SHCNE_RENAMEFOLDER = 0x00020000, // The filesystem has renamed a folder
        SHCNE_RENAMEITEM = 0x00000001,   // The filesystem has renamed a file
        SHCNE_RMDIR = 0x00000010,
        SHCNE_SERVERDISCONNECT = 0x00004000,
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEIMAGE = 0x00008000,
        SHCNE_UPDATEITEM = 0x00002000
    }
#pragma warning restore CA1069 // Enums values should not be duplicated
}
