// Stand-in for the Gizmo.Client contracts of the UI library (outside library, not available): the interfaces
// the client program implements for the UI, with the members called through them.
namespace Gizmo.Client;

public interface IGizmoClient
{
    string CachePathGet();

    string GetCurrentSkinPath();
}

public interface IImageService
{
}

public interface IAppExeExecutionContext
{
    /// <summary>
    /// Runs the executable; the UI calls this on the context it got from AppExeExecutionContextGetAsync.
    /// </summary>
    Task ExecuteAsync(CancellationToken cancellationToken = default);
}

public interface IAppExecutionContextResult
{
    IAppExeExecutionContext ExecutionContext { get; }
}

public interface IAppExecutionContextSyncInfo
{
}
