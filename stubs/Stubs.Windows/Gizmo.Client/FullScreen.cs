// Stand-in for the full-screen contracts of the UI library (Gizmo.Client, outside library, not available): what
// the UI asks of the client when a window enters or leaves full screen and session lock, and the results (a
// full-screen result carries on the result of entering or leaving the session lock).
using System.Windows;
using CoreLib;

namespace Gizmo.Client;

public enum ClientOwner
{
    Automatic,
    Launcher,
    ContainerWindow,
}

public class FullScreenEnterOptions
{
    public static FullScreenEnterOptions Default => new();

    public bool IsFullscreen { get; set; }

    public bool LockSession { get; set; }

    public string LockMessage { get; set; }

    public bool TrayIcon { get; set; }

    /// <summary>
    /// The window to show in full screen, when it is a WPF window.
    /// </summary>
    public object Parent { get; set; }

    public ClientOwner OwnerType { get; set; }

    public System.Windows.Forms.Screen Screen { get; set; }

    public WindowStartupLocation Location { get; set; }

    public bool TopMost { get; set; }

    public bool IsActive { get; set; }
}

public class FullScreenExitOptions
{
    public static FullScreenExitOptions Default => new();

    public bool LockSession { get; set; }

    public object Parent { get; set; }

    public WindowStartupLocation Location { get; set; }

    public WindowStyle WindowStyle { get; set; }

    public bool SetCursorDefault { get; set; }

    public bool HideWindow { get; set; }

    public bool DisableOwner { get; set; }

    public bool EnableCursor { get; set; }
}

public class SessionLockResult(ResultStatus status, Exception exception = null)
{
    public ResultStatus Status { get; } = status;

    public Exception Exception { get; } = exception;
}

public class FullScreenEnterResult(ResultStatus status, Exception exception = null)
{
    public FullScreenEnterResult(SessionLockResult lockResult) : this(lockResult.Status, lockResult.Exception) { }

    public static FullScreenEnterResult Default { get; } = new(ResultStatus.Ok);

    public ResultStatus Status { get; } = status;

    public Exception Exception { get; } = exception;
}

public class FullScreenExitResult(ResultStatus status, Exception exception = null)
{
    public FullScreenExitResult(SessionLockResult lockResult) : this(lockResult.Status, lockResult.Exception) { }

    public static FullScreenExitResult Default { get; } = new(ResultStatus.Ok);

    public ResultStatus Status { get; } = status;

    public Exception Exception { get; } = exception;
}
