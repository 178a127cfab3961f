namespace SharedLib.Dispatcher
{
    /// <summary>
    /// The contract of the parsers a dispatcher holds: each request from the other side (a message that is not
    /// a reply) is offered to them in order until one takes it.
    /// </summary>
    public interface IMessageParser
    {
        /// <summary>
        /// Returns false when the message's command is not one this parser handles; otherwise handles it and
        /// gives the data slots of the reply in <paramref name="result"/>.
        /// </summary>
        bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result);
    }
}
