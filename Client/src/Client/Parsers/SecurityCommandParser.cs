using SharedLib.Commands;
using SharedLib.Management;

namespace Client.Parsers;

/// <summary>
/// The server gives the client its security profiles; slot 2 tells whether it is the first list of the connection.
/// </summary>
internal sealed class SecurityCommandParser : CommandParserBase
{
    public SecurityCommandParser() : base(CommandType.SecurityManagement)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        if (Operation<SecurityManagement>(data) != SecurityManagement.SecurityProfilesSet)
            return false;

        Client.SetSecurityProfiles(((IEnumerable<ISecurityProfile>)TypelessArgument(data, 1)).ToList(), Argument<bool>(data, 2));
        return true;
    }
}
