using CoreLib;
using SharedLib.Commands;

namespace Client.Parsers;

/// <summary>
/// Slot 0 is the power state to enter, slot 1 whether to force it; the reply tells whether the request succeeded.
/// </summary>
internal sealed class PowerManagementCommandParser : CommandParserBase
{
    public PowerManagementCommandParser() : base(CommandType.PowerManagement)
    {
    }

    protected override bool TryParse(object[] data, out object[] result)
    {
        result = Result(Client.SetPowerState(Operation<PowerStates>(data), Argument<bool>(data, 1)));
        return true;
    }
}
