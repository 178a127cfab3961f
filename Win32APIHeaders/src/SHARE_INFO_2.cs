using System.Runtime.InteropServices;

namespace Win32API.Headers
{
    /// <remarks>
    /// The server that shares the resource founds these structures
    /// and sets the information in the SHC.
    /// Basically read-only for us.
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    public struct SHARE_INFO_2
    {
        /// <summary>
        /// The strings are wide-character pointers, and the numeric fields are marshalled as 32-bit
        /// values in this exact order to match the native level-2 layout.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_netname;       // Net name of resource
        [MarshalAs(UnmanagedType.U4)]
        public STYPE shi2_type;           // Type of resource
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_remark;        // Resource description
        [MarshalAs(UnmanagedType.U4)]
        public SHARE_ACCESS shi2_permissions;       // Access permissions
        /// <summary>
        /// These counts are 32-bit fields, so an unlimited value read back as all bits set appears
        /// as -1 in an int.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int shi2_max_uses;        // Maximum use count
        [MarshalAs(UnmanagedType.U4)]
        public int shi2_current_uses;    // Current use count
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_path;          // Path to share
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_passwd;        // Password to use over the net, null for Level 2
    }
}
