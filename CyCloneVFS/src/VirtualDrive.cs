/*
 * Exposes the directory tree under Root as a drive through a CBFS Cbfs object, translating each
 * driver callback into calls on Root and the file and directory objects it returns. The
 * constructor records the root, read-only flag and size, then OnCreateFileSystem builds the
 * storage and wires every handler. Open and create store a GCHandle in FileContext pointing at a
 * StreamUnion (files) or an IcyDirectoryInfo (directories); later read, write, size, attribute,
 * delete and close callbacks recover that object from the handle. Directory listing keeps an
 * IEnumerationContext behind its own handle between calls. Exceptions become Win32 codes via
 * ParseNativeError, and TRACE is defined so the Trace.WriteLine calls here are compiled in.
 */
#define TRACE

using CoreLib;
using callback.CBFSConnect;
using System;
using System.IO;
using System.Buffers;
using CyClone.Core;
using System.Linq;
using System.Runtime.InteropServices;
using static System.Runtime.InteropServices.GCHandle;

namespace CyClone.VFS;

public class VirtualDrive : VirtualDriveBase
{
  /// <summary>
  /// Win32 bit values: the directory attribute bit is tested by IsDirectoryAttribute, and the
  /// write-access bit by IsWriteAccess; the two error codes are written into ResultCode.
  /// </summary>
  private const uint DIRECTORY_ATTRIBUTE = 0x00000010;
  private const uint FILE_WRITE_ACCESS = 0x2;
  private const uint FILE_ATTRIBUTE_READONLY = 0x00000001;
  private const int ERROR_ACCESS_DENIED = 0x5;
  private const int ERROR_NO_SPACE = 0x70;
  /// <summary>
  /// Upper bound used by GetMaxIntValue so byte counts fit into Span and Stream calls that take
  /// int.
  /// </summary>
  private const long INT_MAX_VALUE_LONG = int.MaxValue;

  //just a somewhat random value 0x12345678
  //The uniqueness may not be terribly important.
  //Also see https://www.callback.com/cbfsconnect/docs/net/Class_Cbfs.html#doc_propCbfs_pVolumeId
  //Also see https://www.callback.com/cbfsconnect/docs/net/CbfsConnect_Class_Cbfs_Event_GetVolumeIdEventArgs_Members.html

  private Cbfs? fileSystem;
  private int mountMediaTimeout = 0;
  /// <summary>
  /// Sector counts reported to the driver; OnGetVolumeSize recomputes them, and OnSetAllocationSize
  /// adjusts freeSectors as files grow or shrink.
  /// </summary>
  protected long freeSectors = 0;
  protected long totalSectors = 0;

  /// <summary>
  /// Uses file storage and delegates to the overload that makes a read-only drive of size 0.
  /// </summary>
  public VirtualDrive(IcyDirectoryInfo root) : this(root, StorageType.stFile)
  {
  }

  /// <summary>
  /// Size 0 makes OnGetVolumeSize report the real drive's sizes when Root is a drive root.
  /// </summary>
  public VirtualDrive(IcyDirectoryInfo root, StorageType storageType) : this(root, storageType, 0, true)
  {
  }

  protected long sectorSize = 512;
  private int fileOpenBufferSize = 8192;
  private int fileCreateBufferSize = 8192;

  /// <summary>
  /// VolumeSize is set before OnCreateFileSystem, so it converts with the default 512-byte sector:
  /// size 100 gives 100 * 1048576 / 512 = 204800 sectors. Because OnCreateFileSystem is virtual, an
  /// override runs before any derived constructor body.
  /// </summary>
  public VirtualDrive(IcyDirectoryInfo root, StorageType storageType, long size, bool readOnly)
  {
    Root = root ?? throw new ArgumentNullException(nameof(root));
    IsReadOnly = readOnly;
    VolumeSize = size;
    OnCreateFileSystem(storageType);
  }

  /// <summary>
  /// Raised from OnGetVolumeSize failures and from RaiseErrorEvent.
  /// </summary>
  public event EventHandler<ExceptionEventArgs>? Error;

  private Cbfs FileSystem
  {
    get => fileSystem;
    set
    {
      if (value == null)
      {
        throw new ArgumentNullException(nameof(fileSystem));
      }
      fileSystem = value;
    }
  }
  public IcyDirectoryInfo Root
  {
    get;
    protected set;
  }
  public string? Label
  {
    get;
    set;
  }

  /// <summary>
  /// Passed to MountMedia by Mount; zero is allowed, negatives throw.
  /// </summary>
  public int MountMediaTimeout
  {
    get => mountMediaTimeout;
    set
    {
      if (value < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(MountMediaTimeout));
      }
      mountMediaTimeout = value;
    }
  }
  /// <summary>
  /// Expressed in MiB and stored only as TotalSectors, so the getter recomputes: 204800 sectors at
  /// 512 bytes gives 204800 * 512 / 1048576 = 100. Sizes that aren't whole sectors lose the
  /// remainder.
  /// </summary>
  public long VolumeSize
  {
    get => TotalSectors * SectorSize / (1024 * 1024);
    set
    {
      if (value < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(VolumeSize), "Volume size may not be less than zero.");
      }
      TotalSectors = (value * 1024 * 1024) / SectorSize;
    }
  }
  public long FreeSectors
  {
    get => freeSectors;
    protected set
    {
      if (value < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(FreeSectors), "Free sectors may not be less than zero.");
      }

      freeSectors = value;
    }
  }
  public long TotalSectors
  {
    get => totalSectors;

    protected set
    {
      if (value < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(TotalSectors), "Total sectors may not be less than zero.");
      }

      totalSectors = value;
    }
  }
  /// <summary>
  /// Accepts 512 through 4096 inclusive; changing it does not recompute TotalSectors, so VolumeSize
  /// reads differently afterwards.
  /// </summary>
  public long SectorSize
  {
    get => sectorSize;
    set
    {
      if (value < 512 || value > 4096)
      {
        throw new ArgumentOutOfRangeException(nameof(SectorSize), value, "Sector size must be at least 512 or multiple of 512 and not exceed value of 4096.");
      }

      sectorSize = value;
    }
  }

  public int FileCreateBufferSize
  {
    get => fileCreateBufferSize;
    set
    {
      if (value <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(FileCreateBufferSize));
      }
      fileCreateBufferSize = value;
    }
  }
  public int FileOpenBufferSize
  {
    get => fileOpenBufferSize;
    set
    {
      if (value <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(FileOpenBufferSize));
      }
      fileOpenBufferSize = value;
    }
  }

  /// <summary>
  /// Throws if storage already exists or the storage type is not a defined enum value. All handlers
  /// are attached before CreateStorage, and the Cbfs file cache is turned off so every read and
  /// write reaches OnReadFile and OnWriteFile.
  /// </summary>
  protected virtual void OnCreateFileSystem(StorageType storageType)
  {
    if (fileSystem != null)
    {
      throw new ArgumentException("File system is already created.", nameof(fileSystem));
    }
    if (!Enum.IsDefined(typeof(StorageType), storageType))
    {
      throw new ArgumentException("Invalid storage type specified.", nameof(storageType));
    }
    fileSystem = new Cbfs
    {
      StorageType = (int)storageType,
      RuntimeLicense = "<CBFS_RUNTIME_LICENSE>"
    };
    fileSystem.OnError += OnFileSystemError;
    fileSystem.OnMount += OnFileSystemMount;
    fileSystem.OnUnmount += OnFileSystemUnMount;
    fileSystem.OnGetVolumeSize += OnGetVolumeSize;
    fileSystem.OnGetVolumeLabel += OnGetVolumeLabel;
    fileSystem.OnSetVolumeLabel += OnSetVolumeLabel;
    fileSystem.OnGetVolumeId += OnGetVolumeId;
    fileSystem.OnCreateFile += OnCreateFile;
    fileSystem.OnOpenFile += OnOpenFile;
    fileSystem.OnCloseFile += OnCloseFile;
    fileSystem.OnGetFileInfo += OnGetFileInfo;
    fileSystem.OnEnumerateDirectory += OnEnumerateDirectory;
    fileSystem.OnCloseDirectoryEnumeration += OnCloseDirectoryEnumeration;
    fileSystem.OnSetAllocationSize += OnSetAllocationSize;
    fileSystem.OnSetFileSize += OnSetFileSize;
    fileSystem.OnSetFileAttributes += OnSetFileAttributes;
    fileSystem.OnCanFileBeDeleted += OnCanFileBeDeleted;
    fileSystem.OnDeleteFile += OnDeleteFile;
    fileSystem.OnRenameOrMoveFile += OnRenameOrMoveFile;
    fileSystem.OnReadFile += OnReadFile;
    fileSystem.OnWriteFile += OnWriteFile;
    fileSystem.OnIsDirectoryEmpty += OnIsDirectoryEmpty;
    fileSystem.FileCache = CbfsFileCaches.fcNone;
    fileSystem.FileSystemName = "NTFS";
    fileSystem.UseDirectoryEmptyCheck = true;
    fileSystem.CreateStorage();
  }

  protected virtual void OnDestroyFileSystem()
  {
  }
  /// <summary>
  /// Only traces driver errors; it does not raise the Error event.
  /// </summary>
  private void OnFileSystemError(object sender, CbfsErrorEventArgs e)
  {
    TraceErrorMessage(e.Description, e.ErrorCode);
  }

  protected virtual void OnFileSystemMount(object sender, CbfsMountEventArgs e)
  {
  }
  protected virtual void OnFileSystemUnMount(object sender, CbfsUnmountEventArgs e)
  {
  }
  /// <summary>
  /// Two cases: a drive-root Root with no configured size reports the underlying drive's total and
  /// free space; otherwise the configured TotalSectors is used and free space is that capacity
  /// minus Root.TotalSize.
  /// </summary>
  protected virtual void OnGetVolumeSize(object sender, CbfsGetVolumeSizeEventArgs e)
  {
    long availableSectors = 0;
    long totalSectors = 0;
    try
    {
      // if root drive info is needed...
      if ((Root.IsRoot) & (VolumeSize == 0))
      {
        var driveInfo = Root.GetRootInfo();
        // Sizes are truncated to whole sectors; only FreeSectors is stored here, TotalSectors
        // keeps its configured 0.
        totalSectors = driveInfo.TotalSize / SectorSize;
        availableSectors = driveInfo.AvailableFreeSpace / SectorSize;
        FreeSectors = availableSectors;
      }
      else
      {
        totalSectors = TotalSectors;
        long totalSize = Root.TotalSize;
        if (totalSize == 0)
        {
          availableSectors = TotalSectors;
        }
        else
        {
          // Example: 204800 sectors of 512 bytes is 104857600 bytes; with Root.TotalSize 4194304
          // the free size is 100663296 bytes, reported as 196608 sectors. A root larger than the
          // capacity reports 0 free.
          var freeSize = TotalSectors * SectorSize - totalSize;
          if ((freeSize <= 0) | (totalSize >= TotalSectors * SectorSize))
          {
            availableSectors = 0;
          }
          else
          {
            availableSectors = freeSize / SectorSize;
          }
        }
        TotalSectors = totalSectors;
        FreeSectors = availableSectors;
      }
    }
    catch (Exception ex)
    {
      Error?.Invoke(this, new ExceptionEventArgs(ex));
    }
    finally
    {
      // Runs even after an exception, so the driver then receives whatever values were computed
      // before it, starting from 0.
      e.TotalSectors = totalSectors;
      e.AvailableSectors = availableSectors;
    }
  }

  protected virtual void OnGetVolumeLabel(object sender, CbfsGetVolumeLabelEventArgs e)
  {
    e.Buffer = Label;
  }

  protected virtual void OnSetVolumeLabel(object sender, CbfsSetVolumeLabelEventArgs e)
  {
    // Labels can be read from Label but never changed through the drive.
    e.ResultCode = ERROR_ACCESS_DENIED;
  }

  protected virtual void OnGetVolumeId(object sender, CbfsGetVolumeIdEventArgs e)
  {
    e.VolumeId = 305419896;
  }

  /// <summary>
  /// Looks the path up through Root on every call rather than using a context, so it works for
  /// paths never opened.
  /// </summary>
  protected virtual void OnGetFileInfo(object sender, CbfsGetFileInfoEventArgs e)
  {
    RunImpersonatedIfRequired(() =>
    {
      try
      {
        var file = Root.GetChildFileInfo(e.FileName);
        e.FileExists = file.Exists || file.IsDirectory;
        if (e.FileExists)
        {
          e.CreationTime = file.CreationTime;
          e.LastAccessTime = file.LastAccessTime;
          e.LastWriteTime = file.LastWriteTime;
          e.Attributes = (long)file.Attributes;
          if (!file.IsDirectory)
          {
            // Allocation size mirrors the byte length without rounding up to a sector; directories
            // leave both sizes unset.
            e.Size = file.Length;
            e.AllocationSize = file.Length;
          }
        }

      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  /// <summary>
  /// Works only on an open context: with no handle, or a target that is neither a StreamUnion nor
  /// an IcyDirectoryInfo, it returns without error and changes nothing.
  /// </summary>
  private void OnSetFileAttributes(object sender, CbfsSetFileAttributesEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    IcyFileSystemInfo fileInfo = null;
    if (e.FileContext == IntPtr.Zero)
    {
      return;
    }

    var gc = FromIntPtr(e.FileContext);
    if (!gc.IsAllocated)
    {
      return;
    }

    switch (gc.Target)
    {
      case StreamUnion streamUnion:
        fileInfo = streamUnion.FileInfo;
        break;
      case IcyDirectoryInfo directory:
        fileInfo = directory;
        break;
    }

    if (fileInfo == null)
    {
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        // Attributes of 0 mean no change, and an equal value skips the write.
        if (e.Attributes != 0 && (int)fileInfo.Attributes != e.Attributes)
        {
          fileInfo.Attributes = (System.IO.FileAttributes)e.Attributes;
          fileInfo.SetAtributes();
        }
        // Directories get only attribute changes; for files, DateTime.MinValue marks a time the
        // caller leaves unchanged.
        if (!fileInfo.IsDirectory)
        {
          if (e.CreationTime != DateTime.MinValue && e.CreationTime != fileInfo.CreationTime)
          {
            fileInfo.CreationTime = e.CreationTime;
          }

          if (e.LastAccessTime != DateTime.MinValue && e.LastAccessTime != fileInfo.LastAccessTime)
          {
            fileInfo.LastAccessTime = e.LastAccessTime;
          }

          if (e.LastWriteTime != DateTime.MinValue && e.LastWriteTime != fileInfo.LastWriteTime)
          {
            fileInfo.LastWriteTime = e.LastWriteTime;
          }

          // SetFileTimes runs whenever any time was supplied, even if every supplied value matched
          // and nothing was assigned.
          if (e.CreationTime != DateTime.MinValue || e.LastWriteTime != DateTime.MinValue || e.LastAccessTime != DateTime.MinValue)
          {
            fileInfo.SetFileTimes();
          }
        }
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  /// <summary>
  /// Answers only for a directory context; without one IsEmpty is left as the driver's default.
  /// </summary>
  protected virtual void OnIsDirectoryEmpty(object sender, CbfsIsDirectoryEmptyEventArgs e)
  {
    if (e.DirectoryContext == IntPtr.Zero)
    {
      return;
    }

    var gc = FromIntPtr(e.DirectoryContext);
    if (!gc.IsAllocated)
    {
      return;
    }

    if (gc.Target is not IcyDirectoryInfo directoryInfo)
    {
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        e.IsEmpty = directoryInfo.IsEmpty;
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }

  /// <summary>
  /// Three entry states: a continuing call reuses the saved context; a first call or a restart
  /// builds a new one from DirectoryContext, or from DirectoryName when no context exists. A
  /// non-null handle whose target has the wrong type ends the call with no result.
  /// </summary>
  protected virtual void OnEnumerateDirectory(object sender, CbfsEnumerateDirectoryEventArgs e)
  {
    IEnumerationContext? enumerationContext = null;
    if (e.Restart == false && e.EnumerationContext != IntPtr.Zero)
    {
      enumerationContext = FromIntPtr(e.EnumerationContext).Target as IEnumerationContext;
      if (enumerationContext is null)
      {
        return;
      }
    }


    IcyDirectoryInfo? directory = null;

    if (enumerationContext == null && e.DirectoryContext != IntPtr.Zero)
    {
      directory = FromIntPtr(e.DirectoryContext).Target as IcyDirectoryInfo;

      if (directory is null)
      {
        return;
      }
    }

    RunImpersonatedIfRequired(() =>
    {

      if (enumerationContext is null)
      {
        // The root is named by a single backslash; any other name is resolved under Root.
        var isRoot = string.Equals(e.DirectoryName, "\\");

        if (directory is null)
        {
          directory = isRoot ? Root : Root.GetChildDirectoryInfo(e.DirectoryName, false);
        }

        // An empty or blank mask lists everything.
        string mask = (string.IsNullOrWhiteSpace(e.Mask) ? "*" : e.Mask);
        enumerationContext = directory.GetEnumerationContext(mask);
        var gc = System.Runtime.InteropServices.GCHandle.Alloc(enumerationContext);
        // A restart replaces the saved context, so its handle is freed and it is closed.
        if (e.EnumerationContext != IntPtr.Zero && FromIntPtr(e.EnumerationContext).Target is IEnumerationContext previousContext)
        {
          FromIntPtr(e.EnumerationContext).Free();
          previousContext.Close();
        }
        // The handle stays allocated across calls until OnCloseDirectoryEnumeration or a restart
        // frees it.
        e.EnumerationContext = (IntPtr)gc;
      }

      IcyFileSystemInfo? nextEntry = null;
      try
      {
        // Each call returns at most one entry; a null result means the listing is finished.
        nextEntry = enumerationContext.FindNextEntry();
      }
      catch (Exception ex)
      {
        nextEntry = null;
        // A failure reports the error and FileFound false, which also ends the listing.
        e.ResultCode = ParseNativeError(ex);
      }

      if (nextEntry is not null)
      {
        e.FileFound = true;
        e.FileName = nextEntry.Name;
        e.CreationTime = nextEntry.CreationTime;
        e.LastAccessTime = nextEntry.LastAccessTime;
        e.LastWriteTime = nextEntry.LastWriteTime;
        e.Attributes = (uint)nextEntry.Attributes;

        if (nextEntry.IsDirectory)
        {
          e.AllocationSize = 0;
          e.Size = 0;
        }
        else
        {
          e.Size = nextEntry.Length;
          e.AllocationSize = nextEntry.Length;
        }
      }
      else
      {
        e.FileFound = false;
      }
    });
  }
  /// <summary>
  /// The handle is freed before Close, which is safe because the local variable still holds the
  /// context object.
  /// </summary>
  protected virtual void OnCloseDirectoryEnumeration(object sender, CbfsCloseDirectoryEnumerationEventArgs e)
  {
    if (e.EnumerationContext == IntPtr.Zero)
    {
      return;
    }
    var enumerationContextHandle = FromIntPtr(e.EnumerationContext);
    if (!enumerationContextHandle.IsAllocated)
    {
      return;
    }

    if (enumerationContextHandle.Target is not IEnumerationContext enumerationContext)
    {
      return;
    }
    enumerationContextHandle.Free();

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        enumerationContext.Close();
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  /// <summary>
  /// Charges growth against FreeSectors in whole sectors. Example with 512-byte sectors: allocation
  /// 4096 and length 1000 give 8 - 1 = 7 sectors; shrinking gives a negative change that returns
  /// sectors.
  /// </summary>
  protected virtual void OnSetAllocationSize(object sender, CbfsSetAllocationSizeEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    if (!TryGetStream(e.FileContext, out Stream stream))
    {
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        long allocationChange = e.AllocationSize / SectorSize - stream.Length / SectorSize;

        // The check comes before SetLength so a refused request leaves the stream and counters
        // untouched.
        if (FreeSectors < allocationChange)
        {
          //set error result code to disk full
          e.ResultCode = ERROR_NO_SPACE;
          return;
        }

        // The stream is sized to the allocation, and OnSetFileSize later sets the exact length.
        stream.SetLength(e.AllocationSize);
        FreeSectors -= allocationChange;
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  protected virtual void OnSetFileSize(object sender, CbfsSetFileSizeEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    if (!TryGetStream(e.FileContext, out Stream stream))
    {
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        // Unlike OnSetAllocationSize, this does not touch FreeSectors.
        stream.SetLength(e.Size);
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  protected virtual void OnCanFileBeDeleted(object sender, CbfsCanFileBeDeletedEventArgs e)
  {
    // Depends only on the drive's read-only flag, not on the file.
    e.CanBeDeleted = !IsReadOnly;
  }
  /// <summary>
  /// Uses the open context when it exists and frees its handle; otherwise resolves the path,
  /// switching to a directory object when the path names a directory.
  /// </summary>
  protected virtual void OnDeleteFile(object sender, CbfsDeleteFileEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    IcyFileSystemInfo? fileInfo = null;

    if (e.FileContext != IntPtr.Zero)
    {
      var gc = FromIntPtr(e.FileContext);
      if (gc.IsAllocated)
      {
        switch (gc.Target)
        {
          case StreamUnion streamUnion:
            fileInfo = streamUnion.FileInfo;
            break;

          case IcyDirectoryInfo directory:
            fileInfo = directory;
            break;
        }
        gc.Free();
      }
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        if (fileInfo is null)
        {
          fileInfo = Root.GetChildFileInfo(e.FileName, true);
          if (fileInfo.IsDirectory)
          {
            fileInfo = Root.GetChildDirectoryInfo(e.FileName, false);
          }
        }
        fileInfo.Delete();
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  /// <summary>
  /// Resolves both names through Root on each call; no open context is used, so MoveTo acts on a
  /// freshly looked-up object.
  /// </summary>
  protected virtual void OnRenameOrMoveFile(object sender, CbfsRenameOrMoveFileEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        string newPath = Root.GetChildPath(e.NewFileName);

        IcyFileSystemInfo fileInfo = Root.GetChildFileInfo(e.FileName);
        if (fileInfo.IsDirectory)
        {
          fileInfo = Root.GetChildDirectoryInfo(e.FileName, false);
        }

        fileInfo.MoveTo(newPath);
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }

  /// <summary>
  /// A directory bit in the attributes makes a directory, anything else a file.
  /// </summary>
  protected virtual void OnCreateFile(object sender, CbfsCreateFileEventArgs e)
  {
    if (IsReadOnly)
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {

        if (IsDirectoryAttribute(e.Attributes))
        {
          var directory = Root.GetChildDirectoryInfo(e.FileName, false);
          directory.Create();
          e.FileContext = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(directory);
        }
        else
        {
          var fileInfo = Root.GetChildFileInfo(e.FileName, false);
          var accessFlags = GetFileAccessFlags();
          // FileMode.Create truncates an existing file; the share flags let other handles read,
          // write and delete while this one is open.
          var stream = new BufferedStream(fileInfo.Open(FileMode.Create, accessFlags, FileShare.Read | FileShare.Write | FileShare.Delete, FileCreateBufferSize, FileOptions.None));

          var streamUnion = new StreamUnion(fileInfo, stream);
          // The handle keeps the StreamUnion alive until OnCloseFile or OnDeleteFile frees it.
          e.FileContext = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(streamUnion);
        }
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }
  /// <summary>
  /// On a read-only drive only requests asking for write access are refused; read-only opens
  /// continue.
  /// </summary>
  protected virtual void OnOpenFile(object sender, CbfsOpenFileEventArgs e)
  {
    if (IsReadOnly && IsWriteAccess(e.DesiredAccess))
    {
      e.ResultCode = ERROR_ACCESS_DENIED;
      return;
    }

    RunImpersonatedIfRequired(() =>
    {
      try
      {
        if (!IsDirectoryAttribute(e.Attributes))
        {
          var fileInfo = Root.GetChildFileInfo(e.FileName, false);
          var accessFlags = GetFileAccessFlags();

          // A read-only file attribute drops Write from the requested access so opening the file
          // does not fail.
          if ((e.Attributes & FILE_ATTRIBUTE_READONLY) == FILE_ATTRIBUTE_READONLY)
          {
            accessFlags &= ~FileAccess.Write;
          }

          // FileMode.Open fails for a missing file, and that exception becomes the result code.
          var stream = new BufferedStream(fileInfo.Open(FileMode.Open, accessFlags, FileShare.Read | FileShare.Write | FileShare.Delete, FileOpenBufferSize, FileOptions.None));

          var streamUnion = new StreamUnion(fileInfo, stream);
          e.FileContext = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(streamUnion);
        }
        else
        {
          var directory = Root.GetChildDirectoryInfo(e.FileName);
          e.FileContext = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(directory);
        }
      }
      catch (Exception ex)
      {
        e.ResultCode = ParseNativeError(ex);
      }
    });
  }

  /// <summary>
  /// Frees the handle unless DeleteFile is set, leaving it allocated so OnDeleteFile can read the
  /// same context and free it there.
  /// </summary>
  protected virtual void OnCloseFile(object sender, CbfsCloseFileEventArgs e)
  {
    if (e.FileContext == IntPtr.Zero)
    {
      return;
    }

    var gc = FromIntPtr(e.FileContext);
    if (!gc.IsAllocated)
    {
      return;
    }

    if (gc.Target is IcyDirectoryInfo)
    {
      if (!e.DeleteFile)
      {
        gc.Free();
      }

      return;
    }

    // Passing !e.DeleteFile makes TryGetStream free the handle only when no delete follows.
    if (!TryGetStream(e.FileContext, out Stream stream, !e.DeleteFile))
    {
      return;
    }

    try
    {
      RunImpersonatedIfRequired(() =>
      {
        stream.Close();
        stream.Dispose();
      });
    }
    catch (Exception ex)
    {
      e.ResultCode = ParseNativeError(ex);
    }
  }

  /// <summary>
  /// Reads from the caller's absolute position; with the Cbfs cache off, requests may jump around,
  /// so the seek is skipped only when already in place.
  /// </summary>
  private unsafe void OnReadFile(object sender, CbfsReadFileEventArgs e)
  {
    if (!TryGetStream(e.FileContext, out Stream stream))
    {
      return;
    }

    try
    {
      RunImpersonatedIfRequired(() =>
      {
        //This is why we want to disable the read/write buffering on cbfs disk drives.
        //We don't want to do this in minifilter virtual disk driver where it is needed
        if (stream.Position != e.Position)
        {
          stream.Seek(e.Position, SeekOrigin.Begin);
        }

        // Example: a request for 3000000000 bytes is clamped to 2147483647.
        int bytesToRead = GetMaxIntValue(e.BytesToRead);
        var dataContainer = new Span<byte>((void*)e.Buffer, bytesToRead);

        // The rented array may be longer than requested, so only the bytesRead prefix is copied
        // into the native buffer.
        var byteBuffer = ArrayPool<byte>.Shared.Rent(bytesToRead);

        try
        {
          // A single Read may return fewer bytes than asked; BytesRead reports the real count, 0
          // at end of file.
          int bytesRead = stream.Read(byteBuffer, 0, bytesToRead);
          var byteData = new Span<byte>(byteBuffer).Slice(0, bytesRead);
          byteData.CopyTo(dataContainer);

          e.BytesRead = bytesRead;
        }
        catch
        {
          throw;
        }
        finally
        {
          ArrayPool<byte>.Shared.Return(byteBuffer);
        }
      });
    }
    catch (Exception ex)
    {
      TraceErrorMessage(ex.Message);
      e.ResultCode = ParseNativeError(ex);
    }
  }

  /// <summary>
  /// Mirrors OnReadFile: seek if needed, copy the native buffer into a pooled array, write it.
  /// </summary>
  protected virtual unsafe void OnWriteFile(object sender, CbfsWriteFileEventArgs e)
  {
    if (!TryGetStream(e.FileContext, out Stream stream))
    {
      return;
    }

    try
    {
      RunImpersonatedIfRequired(() =>
      {
        //This is why we want to disable the read/write buffering on cbfs disk drives.
        //We don't want to do this in minifilter virtual disk driver where it is needed
        if (stream.Position != e.Position)
        {
          stream.Seek(e.Position, SeekOrigin.Begin);
        }

        int bytesToWrite = GetMaxIntValue(e.BytesToWrite);
        var byteSpan = new ReadOnlySpan<byte>((void*)e.Buffer, bytesToWrite);
        var byteBuffer = ArrayPool<byte>.Shared.Rent(bytesToWrite);

        try
        {
          byteSpan.CopyTo(byteBuffer);
          stream.Write(byteBuffer, 0, bytesToWrite);
        }
        catch
        {
          throw;
        }
        finally
        {
          ArrayPool<byte>.Shared.Return(byteBuffer);
        }

        // Set only after Write returns, which either writes every byte or throws, so the full
        // count is reported.
        e.BytesWritten = bytesToWrite;
      });
    }
    catch (Exception ex)
    {
      TraceErrorMessage(ex.Message);
      e.ResultCode = ParseNativeError(ex);
    }
  }
  private int GetMaxIntValue(long longValue)
  {
    return (int)Math.Min(longValue, INT_MAX_VALUE_LONG);
  }

  /// <summary>
  /// Example: 0x11 (read-only directory) still has the 0x10 bit set, so it counts as a directory.
  /// </summary>
  protected bool IsDirectoryAttribute(int attributes)
  {
    return ((DIRECTORY_ATTRIBUTE & attributes) == DIRECTORY_ATTRIBUTE);
  }

  protected bool IsWriteAccess(int desiredAccess)
  {
    return ((desiredAccess & FILE_WRITE_ACCESS) == FILE_WRITE_ACCESS);
  }

  /// <summary>
  /// Returns the NativeErrorCode of the innermost Win32Exception, else the Win32 code an HRESULT
  /// carries (a missing file gives ERROR_FILE_NOT_FOUND), else ERROR_GEN_FAILURE (0x1F).
  /// </summary>
  protected int ParseNativeError(Exception ex)
  {
    // GetBaseException walks to the innermost exception, so a wrapped Win32Exception is still
    // found.
    var exception = ex.GetBaseException();
    var win32ex = exception as System.ComponentModel.Win32Exception;

    if (win32ex != null)
    {
      return win32ex.NativeErrorCode;
    }

    // Example: HResult 0x80070005 shifts to 0x8007 and masks to 5; any HResult with other upper
    // bits gives 0x1F.
    return ((uint)exception.HResult >> 16) == 0x8007 ? exception.HResult & 0xFFFF : 0x1F;
  }

  /// <summary>
  /// Exceptions thrown by Error subscribers are traced and swallowed so they never escape.
  /// </summary>
  protected void RaiseErrorEvent(Exception ex)
  {
    try
    {
      Error?.Invoke(this, new ExceptionEventArgs(ex));
    }
    catch (Exception e)
    {
      System.Diagnostics.Trace.WriteLine(string.Format("VFS Exception Handler exception thrown {0}", e.ToString()));
    }
  }

  /// <summary>
  /// Succeeds only for a StreamUnion target with a non-null stream; directory targets return false.
  /// When freeGcHandle is set the handle is freed in finally, whatever the result.
  /// </summary>
  protected virtual bool TryGetStream(IntPtr context, out Stream? stream, bool freeGcHandle = false)
  {
    stream = null;
    if (context == IntPtr.Zero)
    {
      return false;
    }

    var gc = FromIntPtr(context);
    try
    {
      if (gc.Target is not StreamUnion streamUnion)
      {
        return false;
      }

      stream = streamUnion.Stream;

      return (stream is not null);
    }
    catch
    {
      throw;
    }
    finally
    {
      if (freeGcHandle)
      {
        gc.Free();
      }
    }
  }

  public override void Mount()
  {
    MountMedia(MountMediaTimeout);
  }

  /// <summary>
  /// IsMounted is set only after MountMedia returns, so a failed mount leaves the drive unmounted.
  /// </summary>
  public virtual void MountMedia(int timeout)
  {
    if (IsMounted)
    {
      throw new ArgumentException("Drive is already mounted.");
    }

    FileSystem.MountMedia(timeout);
    IsMounted = true;
  }

  public override void Unmount(bool force)
  {
    // Mounting points are removed, last first as the list shrinks, before the media is unmounted.
    var points = FileSystem.MountingPoints.Count;

    if (points > 0)
    {
      foreach(var index in Enumerable.Range(0, points))
      {
        // Example: with 3 points the indices removed are 2, 1, 0.
        FileSystem.RemoveMountingPoint(points - 1 - index, null, 0, 0);
      }
    }

    // IsMounted is cleared only if UnmountMedia does not throw.
    FileSystem.UnmountMedia(force);
    IsMounted = false;
  }

  /// <summary>
  /// Blank or whitespace names throw ArgumentNullException as well as null; flags default to 0.
  /// </summary>
  public void AddMountPoint(string mountPoint)
  {
    if (string.IsNullOrWhiteSpace(mountPoint))
    {
      throw new ArgumentNullException("mountPoint");
    }
    FileSystem.AddMountingPoint(mountPoint, 0, 0);
  }

  public void AddMountPoint(string mountPoint, int flags)
  {
    if (string.IsNullOrWhiteSpace(mountPoint))
    {
      throw new ArgumentNullException(nameof(mountPoint));
    }
    FileSystem.AddMountingPoint(mountPoint, flags, 0);
  }

  private void TraceErrorMessage(string message)
  {
    System.Diagnostics.Trace.WriteLine( "VirtualDrive error " + message);
  }
  private void TraceErrorMessage(string message, int errorCode)
  {
    System.Diagnostics.Trace.WriteLine(string.Format("{0} error {1}, error code {2}", "VirtualDrive", message, errorCode));
  }
}
