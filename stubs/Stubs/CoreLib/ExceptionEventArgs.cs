// Stand-in for CoreLib's ExceptionEventArgs (outside library, not available): hands an exception to an
// event's handlers.
namespace CoreLib;

public class ExceptionEventArgs(Exception exception) : EventArgs
{
    public Exception Exception { get; } = exception;
}
