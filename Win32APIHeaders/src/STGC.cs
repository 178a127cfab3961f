using System;

namespace Win32API.Headers
{
    /// <summary>
    /// Specifies how changes are committed in the IStream::Commit or IStorage::Commit methods.
    /// </summary>
    [Flags]
    public enum STGC
    {
        /// <summary>
        /// Flushes the stream object to the level of the parent storage.
        /// </summary>
        DEFAULT = 0,

        /// <summary>
        /// Normal commit. Changes are written in a specific order to disk.
        /// </summary>
        OVERWRITE = 1,

        /// <summary>
        /// If the current storage object is a non-root storage object, that object is
        /// committed and all changes are reflected in its parent object. If the object is
        /// a transacted, root storage object, then changes are flushed to the parent object
        /// but are not committed to disk. If the parent is also a transacted storage object,
        /// it is not written to disk. If the parent is the root storage object, the changes
        /// are written to disk and that object is committed.<para/>
        /// 
        /// This option is only valid for IStorage::Commit.
        /// </summary>
        ONLYIFCURRENT = 2,

        /// <summary>
        /// Don't use this flag in transacted mode. It creates synchronization hazards for
        /// the disk version of the file (if there are no outstanding references to the file,
        /// the system could attempt to write this changes before the writes for changes made
        /// in transacted mode).<para/>
        /// 
        /// This option is valid only for IStorage::Commit and root storage objects.
        /// Using it also causes DEFAULT to also be set automatically.
        /// </summary>
        DANGEROUSLYCOMMITMERELYTODISKCACHE = 4,

        /// <summary>
        /// Reserved for future use.
        /// </summary>
        CONSOLIDATE = 8
    }
}
