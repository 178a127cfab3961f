using SharedLib.Commands;

namespace Client.Parsers;

/// <summary>
/// The server restarts or stops the client, gives it its host number, or puts it out of order or in maintenance.
/// </summary>
internal sealed class ClientOperationsCommandParser : CommandParserBase
{
    public ClientOperationsCommandParser() : base(CommandType.ClientOperations)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        switch (Operation<ClientOperations>(data))
        {
            case ClientOperations.Restart:
                Client.Restart();
                return true;
            case ClientOperations.Stop:
                Client.Stop();
                return true;
            case ClientOperations.IdSet:
                Client.Id = Argument<int>(data, 1);
                return true;
            case ClientOperations.OutOfOrderSet:
                Client.IsOutOfOrder = Argument<bool>(data, 1);
                return true;
            case ClientOperations.MaintenanceSet:
                Client.SetMaintenance(Argument<bool>(data, 1));
                return true;
            default:
                return false;
        }
    }
}
