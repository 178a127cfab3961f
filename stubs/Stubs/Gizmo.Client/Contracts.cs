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
}

public interface IAppExecutionContextResult
{
    IAppExeExecutionContext ExecutionContext { get; }
}

public interface IAppExecutionContextSyncInfo
{
}
