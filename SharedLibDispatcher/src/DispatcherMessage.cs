using MessagePack;
using SharedLib.Commands;

namespace SharedLib.Dispatcher
{
    /// <summary>
    /// One message on a connection: a request, or the reply to the request with the same id.
    /// </summary>
    [MessagePackObject]
    public class DispatcherMessage
    {
        [Key(0)]
        public int Id { get; set; }

        [Key(1)]
        public bool IsReply { get; set; }

        [Key(2)]
        public CommandType Type { get; set; }

        /// <summary>
        /// How the operation ended; set on replies only.
        /// </summary>
        [Key(3)]
        public OperationState State { get; set; }

        /// <summary>
        /// The parameters of a request, the result slots of a reply.
        /// </summary>
        [Key(4)]
        public object[] Data { get; set; }
    }
}
