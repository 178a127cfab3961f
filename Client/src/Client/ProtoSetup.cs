using MessagePack;
using SharedLib.Dispatcher;

namespace Client;

/// <summary>
/// Message protocol set-up, done once before the client starts.
/// </summary>
internal static class ProtoSetup
{
    /// <summary>
    /// The payloads the client serializes itself (MessagePackSerializer calls without options) use the
    /// options of the dispatcher's messages, which read its results.
    /// </summary>
    internal static void InitTypes()
    {
        MessagePackSerializer.DefaultOptions = MessageDispatcherBase.SerializerOptions;
    }
}
