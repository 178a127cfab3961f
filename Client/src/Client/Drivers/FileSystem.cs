using callback.CBFSConnect;

namespace Client.Drivers;

/// <summary>
/// The virtual file system driver, which user storage drives are mounted on.
/// </summary>
public sealed class FileSystem : CBHelperBase<Cbfs>
{
}
