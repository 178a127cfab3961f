using MessagePack;
using SharedLib.Commands;
using SharedLib.Dispatcher;

namespace Client.Parsers;

/// <summary>
/// Takes the server's requests of one command type and runs them on the client. The message is laid out as the
/// client's own requests are: slot 0 names the operation, the slots after it carry its arguments as MessagePack
/// payloads; a result goes back as a payload in the reply's first slot.
/// </summary>
internal abstract class CommandParserBase : IMessageParser
{
    private readonly CommandType _commandType;

    protected CommandParserBase(CommandType commandType)
    {
        _commandType = commandType;
    }

    protected static GizmoClient Client => GizmoClient.Current;

    public bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result)
    {
        result = null;
        return message.Type == _commandType && TryParse(message.Data, out result);
    }

    /// <summary>
    /// Returns false for an operation the client does not have, so the server is told it is not supported.
    /// </summary>
    protected abstract bool TryParse(object[] data, out object[] result);

    protected static TOperation Operation<TOperation>(object[] data) where TOperation : struct, Enum
        => (TOperation)Enum.ToObject(typeof(TOperation), data[0]);

    protected static T Argument<T>(object[] data, int index)
        => MessagePackSerializer.Deserialize<T>((byte[])data[index], MessageDispatcherBase.SerializerOptions);

    /// <summary>
    /// An argument given by its interface (a profile list, an event): the payload carries its runtime type.
    /// </summary>
    protected static object TypelessArgument(object[] data, int index)
        => MessagePackSerializer.Typeless.Deserialize((byte[])data[index]);

    protected static object[] Result<T>(T value)
        => new object[] { MessagePackSerializer.Serialize(value, MessageDispatcherBase.SerializerOptions) };
}
