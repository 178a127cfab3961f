using System;
using Win32API.Headers.ShellApi.Structures;

namespace GizmoShell
{
    /// <summary>
    /// An application bar window registered with the tray through ABM_NEW.
    /// </summary>
    public class ShellAppBar : WindowInfo
    {
        public ShellAppBar(_APPBARDATAV2 data) : base(new IntPtr(data.hWnd))
        {
        }
    }
}
