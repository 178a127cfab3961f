namespace Client;

/// <summary>
/// The running client, for code that is not handed it (the server command parsers).
/// </summary>
public static class ClientInstance
{
    public static GizmoClient Instance { get; internal set; }
}
