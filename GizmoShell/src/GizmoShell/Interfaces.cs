namespace GizmoShell
{
    /// <summary>
    /// A tray icon as ShellTray hands it out (implemented by ShellNotifyIcon).
    /// </summary>
    public interface IShellNotifyIcon
    {
    }

    /// <summary>
    /// A shell item (implemented by ShellItemBase).
    /// </summary>
    public interface IShellItemBase
    {
    }
}
