namespace Client;

/// <summary>
/// The client as run by the service control manager (EntryPoint.ENABLE_CLIENT_SERVICE): its log
/// events then carry this name as their source (SourceContextEnricher).
/// </summary>
public static class ClientService
{
}
