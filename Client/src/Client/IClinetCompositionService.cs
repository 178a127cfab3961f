namespace Client;

/// <summary>
/// The client's plugin composition, as exported to plugins.
/// </summary>
public interface IClinetCompositionService
{
}
