using SharedLib.Dispatcher;

namespace Client.Parsers;

/// <summary>
/// Registered for a command group that the client has nothing to run for: it takes no message, so the server is
/// told the operation is not supported.
/// </summary>
internal abstract class UnsupportedCommandParser : IMessageParser
{
    public bool TryParse(IMessageDispatcher dispatcher, DispatcherMessage message, out object[] result)
    {
        result = null;
        return false;
    }
}

internal sealed class BenchmarkParser : UnsupportedCommandParser { }

internal sealed class cyCommandParser : UnsupportedCommandParser { }

internal sealed class VFSCommandParser : UnsupportedCommandParser { }

internal sealed class ProcessOperationParser : UnsupportedCommandParser { }

internal sealed class ImagingOperationsParser : UnsupportedCommandParser { }

internal sealed class ClientSystemManagementCommandParser : UnsupportedCommandParser { }

internal sealed class ClientSystemMonitoringCommandParser : UnsupportedCommandParser { }

internal sealed class TaskOperationParser : UnsupportedCommandParser { }
