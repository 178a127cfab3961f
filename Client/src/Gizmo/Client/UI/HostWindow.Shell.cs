namespace Gizmo.Client.UI;

public partial class HostWindow
{
    /// <summary>
    /// The web view cannot start without the Explorer shell: starts Explorer when no shell runs.
    /// </summary>
    /// <param name="started">Set when Explorer was started.</param>
    private static void EnsureShellIsRunning(out bool started)
    {
        started = !GizmoShell.Shell.IsExplorerShellRunning;
        if (started)
            GizmoShell.Shell.StartDefault();
    }
}
