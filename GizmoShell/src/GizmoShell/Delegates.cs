/*
 * Event delegate types; Message is the Windows Forms window message.
 */
using System.Windows.Forms;

namespace GizmoShell
{
    public delegate void ShellNotifyIconEventDelegate(IShellNotifyIcon icon);

    public delegate void WindowMessageDlegeate(Message message);
}
