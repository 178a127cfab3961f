namespace Win32API.Headers
{
    /// <summary>
    /// The access permissions for the resource.
    /// This member can be one or more of the permission flags listed below.
    /// </summary>
    public enum SHARE_ACCESS
    {
        /// <summary>
        /// The values below are single-bit flags, so several permissions combine with bitwise OR.
        /// </summary>
        ACCESS_READ = 0x0001, // Permission to read data from the resource.
        ACCESS_WRITE = 0x0002, // Permission to write data to the resource.
        ACCESS_CREATE = 0x0004, // Permission to create an instance of the resource, such as a file.
        ACCESS_EXEC = 0x0008, // Permission to execute the resource.
        ACCESS_DELETE = 0x0010, // Permission to delete the resource.
        ACCESS_ATRIB = 0x0020, // Permission to get or set resource attributes, such as times, permissions, and mode.
        ACCESS_PERM = 0x0040, // Permission to change the resource's permissions.
        /// <summary>
        /// ACCESS_GROUP lies outside ACCESS_ALL, so 0x7F covers only the seven permissions above
        /// it.
        /// </summary>
        ACCESS_GROUP = 0x8000, // Used internally.
        /// <summary>
        /// 0x7F is 0x01 | 0x02 | 0x04 | 0x08 | 0x10 | 0x20 | 0x40.
        /// </summary>
        ACCESS_ALL = 0x7F        // Combines all previous access permissions.
    }
}
