using System.IO;
using CyClone.Core;

namespace CyClone.VFS;

/// <summary>
/// An open file's context: the file and the stream it was opened with.
/// </summary>
public sealed record StreamUnion(IcyFileInfo FileInfo, Stream Stream);
