using SharedLib.Commands;

namespace Client.Parsers;

/// <summary>
/// The server uninstalls the client; slot 1 set, it only deactivates it.
/// </summary>
internal sealed class ClientModuleManagementCommandParser : CommandParserBase
{
    public ClientModuleManagementCommandParser() : base(CommandType.ClientModuleManagement)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        if (Operation<ClientModuleManagement>(data) != ClientModuleManagement.Uninstall)
            return false;

        Client.Uninstall(Argument<bool>(data, 1));
        return true;
    }
}
