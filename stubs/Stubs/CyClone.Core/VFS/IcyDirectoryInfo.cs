// Stand-in for CyClone.Core's IcyDirectoryInfo and IEnumerationContext (outside library, not available):
// a folder served as a drive, over System.IO. A driver path such as \dir\file names a child under this
// folder, on any OS.
namespace CyClone.Core;

public class IcyDirectoryInfo : IcyFileSystemInfo
{
    public IcyDirectoryInfo(string path) : this(new DirectoryInfo(path))
    {
    }

    internal IcyDirectoryInfo(DirectoryInfo info) : base(info)
    {
    }

    public bool IsRoot => Path.GetPathRoot(FullName) == FullName;

    // Bytes held by every file in the tree.
    public long TotalSize => new DirectoryInfo(FullName).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);

    public bool IsEmpty => !Directory.EnumerateFileSystemEntries(FullName).Any();

    public DriveInfo GetRootInfo() => new(FullName);

    public void Create() => Directory.CreateDirectory(FullName);

    public override void Delete() => Directory.Delete(FullName);

    public override void MoveTo(string path) => Directory.Move(FullName, path);

    public string GetChildPath(string path) =>
        Path.Combine(FullName, path.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar));

    // With mustExist, a path that is neither a file nor a folder throws FileNotFoundException.
    public IcyFileInfo GetChildFileInfo(string path, bool mustExist = false)
    {
        var file = new IcyFileInfo(new FileInfo(GetChildPath(path)));
        if (mustExist && !file.Exists && !file.IsDirectory)
        {
            throw new FileNotFoundException("File not found.", path);
        }
        return file;
    }

    public IcyDirectoryInfo GetChildDirectoryInfo(string path, bool mustExist = false)
    {
        var directory = new IcyDirectoryInfo(GetChildPath(path));
        if (mustExist && !directory.IsDirectory)
        {
            throw new DirectoryNotFoundException(path);
        }
        return directory;
    }

    public IEnumerationContext GetEnumerationContext(string mask) =>
        new EnumerationContext(new DirectoryInfo(FullName).EnumerateFileSystemInfos(mask).GetEnumerator());

    private sealed class EnumerationContext(IEnumerator<FileSystemInfo> entries) : IEnumerationContext
    {
        // Null once every entry matching the mask was found.
        public IcyFileSystemInfo FindNextEntry() => !entries.MoveNext() ? null : entries.Current switch
        {
            DirectoryInfo directory => new IcyDirectoryInfo(directory),
            var file => new IcyFileInfo((FileInfo)file)
        };

        public void Close() => entries.Dispose();
    }
}

public interface IEnumerationContext
{
    IcyFileSystemInfo FindNextEntry();

    void Close();
}
