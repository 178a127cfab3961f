// Stand-in for CoreLib's ExceptionHelper (outside library, not available): tells whether a program can
// carry on after an exception, i.e. neither it nor any inner exception is one that leaves the process in
// an unknown state.
using System.Runtime.InteropServices;

namespace CoreLib;

public static class ExceptionHelper
{
    public static bool IsHandalableException(Exception exception)
    {
        for (var ex = exception; ex != null; ex = ex.InnerException)
        {
            if (ex is OutOfMemoryException or StackOverflowException or AccessViolationException
                or InvalidProgramException or BadImageFormatException or SEHException)
                return false;
            if (ex is AggregateException aggregate && !aggregate.InnerExceptions.All(IsHandalableException))
                return false;
        }
        return true;
    }
}
