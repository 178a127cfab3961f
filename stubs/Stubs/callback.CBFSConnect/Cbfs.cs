// Stand-in for the CBFS Connect driver's Cbfs class (third-party driver library, not available; no driver
// is installed here). It keeps what it is given and raises its events for its caller, as the driver does
// when the OS routes a request to a mounted drive; GetByMountingPoint plays the OS's part of finding the
// drive. It checks no licence: a runtime licence set on it is ignored.
using System.Collections.Concurrent;

namespace callback.CBFSConnect;

public class Cbfs
{
    private static readonly ConcurrentDictionary<string, Cbfs> mounted = new();
    private bool mediaMounted;

    public int StorageType { get; set; }

    public string RuntimeLicense { set { } }

    public CbfsFileCaches FileCache { get; set; }

    public string FileSystemName { get; set; }

    public bool UseDirectoryEmptyCheck { get; set; }

    public List<string> MountingPoints { get; } = new();

    public event EventHandler<CbfsErrorEventArgs> OnError;
    public event EventHandler<CbfsMountEventArgs> OnMount;
    public event EventHandler<CbfsUnmountEventArgs> OnUnmount;
    public event EventHandler<CbfsGetVolumeSizeEventArgs> OnGetVolumeSize;
    public event EventHandler<CbfsGetVolumeLabelEventArgs> OnGetVolumeLabel;
    public event EventHandler<CbfsSetVolumeLabelEventArgs> OnSetVolumeLabel;
    public event EventHandler<CbfsGetVolumeIdEventArgs> OnGetVolumeId;
    public event EventHandler<CbfsCreateFileEventArgs> OnCreateFile;
    public event EventHandler<CbfsOpenFileEventArgs> OnOpenFile;
    public event EventHandler<CbfsCloseFileEventArgs> OnCloseFile;
    public event EventHandler<CbfsGetFileInfoEventArgs> OnGetFileInfo;
    public event EventHandler<CbfsEnumerateDirectoryEventArgs> OnEnumerateDirectory;
    public event EventHandler<CbfsCloseDirectoryEnumerationEventArgs> OnCloseDirectoryEnumeration;
    public event EventHandler<CbfsSetAllocationSizeEventArgs> OnSetAllocationSize;
    public event EventHandler<CbfsSetFileSizeEventArgs> OnSetFileSize;
    public event EventHandler<CbfsSetFileAttributesEventArgs> OnSetFileAttributes;
    public event EventHandler<CbfsCanFileBeDeletedEventArgs> OnCanFileBeDeleted;
    public event EventHandler<CbfsDeleteFileEventArgs> OnDeleteFile;
    public event EventHandler<CbfsRenameOrMoveFileEventArgs> OnRenameOrMoveFile;
    public event EventHandler<CbfsReadFileEventArgs> OnReadFile;
    public event EventHandler<CbfsWriteFileEventArgs> OnWriteFile;
    public event EventHandler<CbfsIsDirectoryEmptyEventArgs> OnIsDirectoryEmpty;

    // The drive a mounting point leads to while its media is mounted, else null.
    public static Cbfs GetByMountingPoint(string mountingPoint) =>
        mounted.TryGetValue(mountingPoint, out var cbfs) && cbfs.mediaMounted ? cbfs : null;

    // 0: the driver is not installed (none is here).
    public int GetDriverStatus(string productGuid) => 0;

    // Nothing to create: no driver is installed.
    public void CreateStorage()
    {
    }

    public void MountMedia(int timeout)
    {
        mediaMounted = true;
        OnMount?.Invoke(this, new CbfsMountEventArgs());
    }

    public void UnmountMedia(bool force)
    {
        mediaMounted = false;
        OnUnmount?.Invoke(this, new CbfsUnmountEventArgs());
    }

    public void AddMountingPoint(string mountingPoint, int flags, long authenticationId)
    {
        MountingPoints.Add(mountingPoint);
        mounted[mountingPoint] = this;
    }

    // Removes the named point, or without a name the one at index.
    public void RemoveMountingPoint(int index, string mountingPoint, int flags, long authenticationId)
    {
        mountingPoint ??= MountingPoints[index];
        MountingPoints.Remove(mountingPoint);
        mounted.TryRemove(mountingPoint, out _);
    }

    public void Raise(CbfsGetVolumeSizeEventArgs e) => OnGetVolumeSize?.Invoke(this, e);
    public void Raise(CbfsGetVolumeLabelEventArgs e) => OnGetVolumeLabel?.Invoke(this, e);
    public void Raise(CbfsCreateFileEventArgs e) => OnCreateFile?.Invoke(this, e);
    public void Raise(CbfsOpenFileEventArgs e) => OnOpenFile?.Invoke(this, e);
    public void Raise(CbfsCloseFileEventArgs e) => OnCloseFile?.Invoke(this, e);
    public void Raise(CbfsEnumerateDirectoryEventArgs e) => OnEnumerateDirectory?.Invoke(this, e);
    public void Raise(CbfsCloseDirectoryEnumerationEventArgs e) => OnCloseDirectoryEnumeration?.Invoke(this, e);
    public void Raise(CbfsSetAllocationSizeEventArgs e) => OnSetAllocationSize?.Invoke(this, e);
    public void Raise(CbfsCanFileBeDeletedEventArgs e) => OnCanFileBeDeleted?.Invoke(this, e);
    public void Raise(CbfsDeleteFileEventArgs e) => OnDeleteFile?.Invoke(this, e);
    public void Raise(CbfsRenameOrMoveFileEventArgs e) => OnRenameOrMoveFile?.Invoke(this, e);
    public void Raise(CbfsReadFileEventArgs e) => OnReadFile?.Invoke(this, e);
    public void Raise(CbfsWriteFileEventArgs e) => OnWriteFile?.Invoke(this, e);
    public void Raise(CbfsIsDirectoryEmptyEventArgs e) => OnIsDirectoryEmpty?.Invoke(this, e);
}
