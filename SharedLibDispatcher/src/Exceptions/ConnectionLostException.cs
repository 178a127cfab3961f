using System;

namespace SharedLib.Dispatcher.Exceptions
{
    /// <summary>
    /// The dispatcher has no connection, or lost it before the reply came.
    /// </summary>
    public class ConnectionLostException : Exception
    {
        public ConnectionLostException() : base("The dispatcher has no connection.")
        {
        }
    }
}
