// Stand-in for CyClone.Core's IcyFileSystemInfo and IcyFileInfo (outside library, not available): a file
// or folder under a served root, over System.IO. Attributes and times are read when the object is made;
// SetAtributes() and SetFileTimes() write back what the caller changed.
namespace CyClone.Core;

public abstract class IcyFileSystemInfo
{
    private protected IcyFileSystemInfo(FileSystemInfo info)
    {
        FullName = info.FullName;
        Name = info.Name;
        if (info.Exists || IsDirectory)
        {
            Attributes = info.Attributes;
            CreationTime = info.CreationTimeUtc;
            LastAccessTime = info.LastAccessTimeUtc;
            LastWriteTime = info.LastWriteTimeUtc;
        }
        if (info is FileInfo { Exists: true } file)
        {
            Length = file.Length;
        }
    }

    private protected string FullName { get; }

    public string Name { get; }

    public FileAttributes Attributes { get; set; }

    public DateTime CreationTime { get; set; }

    public DateTime LastAccessTime { get; set; }

    public DateTime LastWriteTime { get; set; }

    public long Length { get; }

    public bool IsDirectory => Directory.Exists(FullName);

    public void SetAtributes() => File.SetAttributes(FullName, Attributes);

    public void SetFileTimes()
    {
        File.SetCreationTimeUtc(FullName, CreationTime);
        File.SetLastAccessTimeUtc(FullName, LastAccessTime);
        File.SetLastWriteTimeUtc(FullName, LastWriteTime);
    }

    public abstract void Delete();

    public abstract void MoveTo(string path);
}

public class IcyFileInfo : IcyFileSystemInfo
{
    internal IcyFileInfo(FileInfo info) : base(info)
    {
    }

    public bool Exists => File.Exists(FullName);

    public Stream Open(FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options) =>
        new FileStream(FullName, mode, access, share, bufferSize, options);

    public override void Delete() => File.Delete(FullName);

    public override void MoveTo(string path) => File.Move(FullName, path);
}
