// Stand-in for CyClone.Core's IMappingsConfiguration, MappingsConfiguration and MappingManager (outside
// library, not available): a folder to serve as a drive, and the list of mappings in force. No virtual
// file system driver is installed here, so a mapping is kept in the list but no drive is mounted.
namespace CyClone.Core;

public interface IMappingsConfiguration
{
    string MountPoint { get; }
    string Label { get; }
    string SourcePath { get; }
    bool ReadOnly { get; }
    long VolumeSize { get; }
}

public class MappingsConfiguration : IMappingsConfiguration
{
    public string MountPoint { get; set; }
    public string Label { get; set; }
    public string SourcePath { get; set; }
    public bool ReadOnly { get; set; }
    public long VolumeSize { get; set; }
}

public static class MappingManager
{
    private static readonly List<IMappingsConfiguration> mappings = new();

    public static void Add(IMappingsConfiguration mapping)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        if (string.IsNullOrWhiteSpace(mapping.MountPoint))
            throw new ArgumentException("A mapping needs a mount point.", nameof(mapping));
        lock (mappings)
        {
            if (mappings.Any(m => string.Equals(m.MountPoint, mapping.MountPoint, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException($"Mount point {mapping.MountPoint} is already in use.");
            mappings.Add(mapping);
        }
    }

    public static void Remove(IMappingsConfiguration mapping)
    {
        lock (mappings)
            mappings.Remove(mapping);
    }

    public static void Clear() => Clear(Enumerable.Empty<IMappingsConfiguration>());

    /// <summary>Removes every mapping except those in <paramref name="keep"/>.</summary>
    public static void Clear(IEnumerable<IMappingsConfiguration> keep)
    {
        var kept = keep.ToList();
        lock (mappings)
            mappings.RemoveAll(m => !kept.Contains(m));
    }
}
