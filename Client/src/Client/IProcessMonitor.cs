namespace Client;

/// <summary>
/// The client's process monitoring, as exported to plugins.
/// </summary>
public interface IProcessMonitor
{
}
