using SharedLib.Applications;
using SharedLib.Commands;

namespace Client.Parsers;

/// <summary>
/// The server gives the client its application profiles; slot 2 tells whether it is the first list of the
/// connection.
/// </summary>
internal sealed class ApplicationCommandParser : CommandParserBase
{
    public ApplicationCommandParser() : base(CommandType.ApplicationManagement)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = null;
        if (Operation<ApplicationManagement>(data) != ApplicationManagement.AppProfilesSet)
            return false;

        Client.SetAppProfiles(((IEnumerable<IAppProfile>)TypelessArgument(data, 1)).ToList(), Argument<bool>(data, 2));
        return true;
    }
}
