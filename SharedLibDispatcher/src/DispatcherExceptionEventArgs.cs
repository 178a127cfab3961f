using System;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// An exception raised while the dispatcher handled a message or ran a queued action.
    /// </summary>
    public class DispatcherExceptionEventArgs : EventArgs
    {
        public DispatcherExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
