namespace Client;

/// <summary>
/// Why the session is locked: a UI window asked for it, in a normal or a full-screen window, or the client
/// ended the session.
/// </summary>
public enum SessionLockReason
{
    UINormal,
    UIFullscreen,
    EndSession,
}

/// <summary>
/// Whether a UI window entered the screen over the session lock or left it.
/// </summary>
public enum SessionScreenStatus
{
    Enter,
    Exit,
}
