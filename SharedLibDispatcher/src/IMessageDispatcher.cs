using System;
using SharedLib.Commands;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// What a parser and the program may reach on a dispatcher.
    /// </summary>
    public interface IMessageDispatcher
    {
        /// <summary>
        /// True while a connected connection is attached.
        /// </summary>
        bool IsValid { get; }

        ISyncOperation CreateSyncOperation(CommandType type, params object[] parameters);

        /// <summary>
        /// Queues an action; it runs on the thread that next calls ProcessInvokeQueue.
        /// </summary>
        void QueueInvoke(Action action);
    }

    public static class MessageDispatcherExtensions
    {
        /// <summary>
        /// Throws <see cref="Exceptions.ConnectionLostException"/> when the dispatcher has no connection.
        /// </summary>
        public static void ThrowIfInvalidDispatcher(this IMessageDispatcher dispatcher)
        {
            if (!dispatcher.IsValid)
                throw new Exceptions.ConnectionLostException();
        }
    }
}
