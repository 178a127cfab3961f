// Stand-in for CyClone.Core's IcySync and cyStructureSync (outside library, not available): brings a
// destination folder tree up to date with a source tree, copying each file that is missing there or
// differs in size or last write time, and counts the bytes to copy and copied.
namespace CyClone.Core;

public interface IcySync
{
    long TotalWritten { get; }
}

public class cyStructureSync : IcySync
{
    private long totalWritten;

    public cyStructureSync(string source, string destination)
    {
        Source = source ?? throw new ArgumentNullException(nameof(source));
        Destination = destination ?? throw new ArgumentNullException(nameof(destination));
    }

    public string Source { get; }

    public string Destination { get; }

    /// <summary>Bytes of the files the running or last sync has to copy.</summary>
    public long Total { get; private set; }

    public long TotalWritten => Interlocked.Read(ref totalWritten);

    public void Sync(CancellationToken cancellationToken = default)
    {
        var source = new DirectoryInfo(Source);
        var pending = new List<(FileInfo File, string Target)>();
        foreach (var file in source.EnumerateFiles("*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(Destination, Path.GetRelativePath(source.FullName, file.FullName));
            var existing = new FileInfo(target);
            if (!existing.Exists || existing.Length != file.Length || existing.LastWriteTimeUtc != file.LastWriteTimeUtc)
                pending.Add((file, target));
        }
        foreach (var directory in source.EnumerateDirectories("*", SearchOption.AllDirectories))
            Directory.CreateDirectory(Path.Combine(Destination, Path.GetRelativePath(source.FullName, directory.FullName)));
        Directory.CreateDirectory(Destination);

        Total = pending.Sum(p => p.File.Length);
        Interlocked.Exchange(ref totalWritten, 0);
        var buffer = new byte[81920];
        foreach (var (file, target) in pending)
        {
            using (var input = file.OpenRead())
            using (var output = new FileStream(target, FileMode.Create, FileAccess.Write))
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    Interlocked.Add(ref totalWritten, read);
                }
            }
            File.SetLastWriteTimeUtc(target, file.LastWriteTimeUtc);
        }
    }
}
