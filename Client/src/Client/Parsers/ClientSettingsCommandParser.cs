/*
 * Handles the server's settings requests by reading the operation from slot 0 and its MessagePack
 * arguments from the later slots through the base class helpers, then calling the client. Only a
 * value read sets a result, serialized into the reply's first slot; any other operation that is
 * not matched returns false.
 */
using SharedLib.Commands;
using SharedLib.Configuration;

namespace Client.Parsers;

/// <summary>
/// The server sets the client's settings whole or one value at a time, reads a value, or tells the client that
/// its group's configuration changed.
/// </summary>
internal sealed class ClientSettingsCommandParser : CommandParserBase
{
    public ClientSettingsCommandParser() : base(CommandType.ClientSettingsManagement)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        switch (Operation<ClientSettingsManagement>(data))
        {
            case ClientSettingsManagement.SettingsSet:
                Client.SetSettings(Argument<ClientSettings>(data, 1), Argument<bool>(data, 2));
                return true;
            case ClientSettingsManagement.SettingsValueSet:
                var name = Argument<string>(data, 1);
                var value = Argument<object>(data, 2);
                // A string value goes to the string overload of SetSettingsValue; anything else,
                // null included, goes to the object overload.
                if (value is string text)
                    Client.SetSettingsValue(name, text);
                else
                    Client.SetSettingsValue(name, value);
                return true;
            case ClientSettingsManagement.SettingsValueGet:
                result = Result(Client.GetSettingsValue<object>(Argument<string>(data, 1)));
                return true;
            case ClientSettingsManagement.GroupConfigurationReset:
                Client.OnResetGroupConfiguration();
                return true;
            default:
                return false;
        }
    }
}
