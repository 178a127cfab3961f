// Stand-in for the CBFS Connect driver's event arguments and file cache setting (third-party driver
// library, not available): what a request carries in, and what the handler hands back to the driver.
// ResultCode is a Win32 error code, 0 for success; contexts are the handles the handlers give out.
namespace callback.CBFSConnect;

public enum CbfsFileCaches
{
    fcNone
}

public class CbfsErrorEventArgs : EventArgs
{
    public int ErrorCode { get; set; }
    public string Description { get; set; }
}

public class CbfsMountEventArgs : EventArgs
{
}

public class CbfsUnmountEventArgs : EventArgs
{
}

public class CbfsGetVolumeSizeEventArgs : EventArgs
{
    public long TotalSectors { get; set; }
    public long AvailableSectors { get; set; }
}

public class CbfsGetVolumeLabelEventArgs : EventArgs
{
    public string Buffer { get; set; }
}

public class CbfsSetVolumeLabelEventArgs : EventArgs
{
    public int ResultCode { get; set; }
}

public class CbfsGetVolumeIdEventArgs : EventArgs
{
    public int VolumeId { get; set; }
}

public class CbfsCreateFileEventArgs : EventArgs
{
    public string FileName { get; set; }
    public int Attributes { get; set; }
    public IntPtr FileContext { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsOpenFileEventArgs : EventArgs
{
    public string FileName { get; set; }
    public int DesiredAccess { get; set; }
    public int Attributes { get; set; }
    public IntPtr FileContext { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsCloseFileEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public bool DeleteFile { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsGetFileInfoEventArgs : EventArgs
{
    public string FileName { get; set; }
    public bool FileExists { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public long Size { get; set; }
    public long AllocationSize { get; set; }
    public long Attributes { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsEnumerateDirectoryEventArgs : EventArgs
{
    public string DirectoryName { get; set; }
    public IntPtr DirectoryContext { get; set; }
    public string Mask { get; set; }
    public bool Restart { get; set; }
    public IntPtr EnumerationContext { get; set; }
    public bool FileFound { get; set; }
    public string FileName { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public long Size { get; set; }
    public long AllocationSize { get; set; }
    public long Attributes { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsCloseDirectoryEnumerationEventArgs : EventArgs
{
    public IntPtr EnumerationContext { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsSetAllocationSizeEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public long AllocationSize { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsSetFileSizeEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public long Size { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsSetFileAttributesEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public long Attributes { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsCanFileBeDeletedEventArgs : EventArgs
{
    public bool CanBeDeleted { get; set; }
}

public class CbfsDeleteFileEventArgs : EventArgs
{
    public string FileName { get; set; }
    public IntPtr FileContext { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsRenameOrMoveFileEventArgs : EventArgs
{
    public string FileName { get; set; }
    public string NewFileName { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsReadFileEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public long Position { get; set; }
    public IntPtr Buffer { get; set; }
    public long BytesToRead { get; set; }
    public long BytesRead { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsWriteFileEventArgs : EventArgs
{
    public IntPtr FileContext { get; set; }
    public long Position { get; set; }
    public IntPtr Buffer { get; set; }
    public long BytesToWrite { get; set; }
    public long BytesWritten { get; set; }
    public int ResultCode { get; set; }
}

public class CbfsIsDirectoryEmptyEventArgs : EventArgs
{
    public IntPtr DirectoryContext { get; set; }
    public bool IsEmpty { get; set; }
    public int ResultCode { get; set; }
}
