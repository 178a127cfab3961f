// Stand-in for CyClone.Core's cyPath (outside library, not available): reads and redirects the user's
// known folders through the Windows shell (SHGetKnownFolderPath / SHSetKnownFolderPath). The
// Environment.SpecialFolder forms of redirection belong to systems older than Vista and are not
// supported.
using System.Runtime.InteropServices;
using Win32API.Headers.Shell32.Enumerations;

namespace CyClone.Core;

public static class cyPath
{
    public static string GetSpecialFolderPath(Guid folderId) => GetSpecialFolderPath(folderId, 0);

    public static string GetSpecialFolderPath(Guid folderId, KF_FLAG flags)
    {
        Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(ref folderId, (uint)flags, IntPtr.Zero, out var path));
        return path;
    }

    public static string GetSpecialFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

    public static void SetSpecialFolderPath(Guid folderId, string path) =>
        Marshal.ThrowExceptionForHR(SHSetKnownFolderPath(ref folderId, 0, IntPtr.Zero, path));

    public static void SetSpecialFolderPath(Environment.SpecialFolder folder, string path) =>
        throw new PlatformNotSupportedException("Special folders are redirected by known folder id.");

    /// <summary>Points the folder at <paramref name="path"/>, or back at its default path when that is null.</summary>
    public static void RedirectSpecialFolder(Guid folderId, string? path, bool createDirectory)
    {
        path ??= GetSpecialFolderPath(folderId, KF_FLAG.KF_FLAG_DEFAULT_PATH);
        if (createDirectory)
            Directory.CreateDirectory(path);
        SetSpecialFolderPath(folderId, path);
    }

    public static void RedirectSpecialFolder(Environment.SpecialFolder folder, string? path, bool createDirectory) =>
        throw new PlatformNotSupportedException("Special folders are redirected by known folder id.");

    [DllImport("shell32.dll")]
    private static extern int SHGetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] out string ppszPath);

    [DllImport("shell32.dll")]
    private static extern int SHSetKnownFolderPath(ref Guid rfid, uint dwFlags, IntPtr hToken, [MarshalAs(UnmanagedType.LPWStr)] string pszPath);
}
