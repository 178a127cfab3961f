namespace Client;

/// <summary>
/// The steps of the client's start, reported through GizmoClient.ActivityChange.
/// </summary>
public enum ClientStartupActivity
{
    SecurityInitialization,
    ConfigurationInitialization,
    InitialConnecting,
    LoadingPlugins,
}
