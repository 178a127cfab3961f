using System;

namespace SharedLib.Dispatcher.Exceptions
{
    /// <summary>
    /// The other side replied that it does not support the operation.
    /// </summary>
    public class OperationNotSupportedException : Exception
    {
        public OperationNotSupportedException(string message) : base(message)
        {
        }
    }
}
