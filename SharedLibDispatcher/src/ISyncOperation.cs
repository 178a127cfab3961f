using System.Threading;
using System.Threading.Tasks;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// One request to the other side: started, it goes out as a message; it completes with the reply to it.
    /// </summary>
    public interface ISyncOperation
    {
        /// <summary>
        /// The first data slot of the reply (for example an image's bytes), or null.
        /// </summary>
        object DataObject { get; }

        Task StartAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Completes with the reply; throws when the other side does not support the operation, when it
        /// failed there, or when the connection was lost first.
        /// </summary>
        Task WaitCompleteAsync(CancellationToken cancellationToken = default);

        void StartEx();

        void WaitCompleteEx();

        /// <summary>
        /// Reads reply slot <paramref name="index"/>, a MessagePack payload, as <typeparamref name="T"/>. A missing
        /// or null slot throws when <paramref name="throwIfNull"/> is set, otherwise gives default.
        /// </summary>
        T GetMessagePackResult<T>(int index = 0, bool throwIfNull = true);
    }
}
