// Stand-in for CyClone.Core's cyDirectory (outside library, not available): directory checks and removal
// that tries each file and folder again a given number of times before giving up.
namespace CyClone.Core;

public static class cyDirectory
{
    public static bool Exists(string path) => Directory.Exists(path);

    /// <summary>
    /// Deletes <paramref name="path"/> (with its contents when <paramref name="recursive"/>), trying each
    /// entry up to <paramref name="retries"/> more times; a last failure goes to <paramref name="onError"/>,
    /// or is thrown when there is none.
    /// </summary>
    public static void RemoveDirectory(string path, bool recursive, int retries, Action<Exception>? onError)
    {
        if (recursive)
        {
            foreach (var file in Directory.EnumerateFiles(path))
                Retry(() => { File.SetAttributes(file, FileAttributes.Normal); File.Delete(file); }, retries, onError);
            foreach (var directory in Directory.EnumerateDirectories(path))
            {
                // A link is removed itself; what it points at is left alone.
                if (File.GetAttributes(directory).HasFlag(FileAttributes.ReparsePoint))
                    Retry(() => Directory.Delete(directory, false), retries, onError);
                else
                    RemoveDirectory(directory, true, retries, onError);
            }
        }
        Retry(() => Directory.Delete(path, false), retries, onError);
    }

    private static void Retry(Action action, int retries, Action<Exception>? onError)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                if (attempt < retries)
                {
                    Thread.Sleep(100);
                    continue;
                }
                if (onError == null)
                    throw;
                onError(ex);
                return;
            }
        }
    }
}
