/*
 * Pairs an ExecutionContext with a success flag and hands that context out through the interface's
 * explicitly implemented ExecutionContext property.
 */
namespace Client;


public class AsyncContextResult : Gizmo.Client.IAppExecutionContextResult
{
    public AsyncContextResult(ExecutionContext cx, bool result)
    {
        this.Context = cx;
        this.IsSuccess = result;
    }

    public bool IsSuccess { get; private set; }

    public ExecutionContext Context { get; private set; }

    Gizmo.Client.IAppExeExecutionContext Gizmo.Client.IAppExecutionContextResult.ExecutionContext => Context;
}
