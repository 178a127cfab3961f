using System;
using System.Windows.Forms;
using GizmoShell;

namespace ShellExample
{
    /// <summary>
    /// Prints the display name and type of the path named on the command line, then acts as the
    /// taskbar and prints each tray icon that is added, changed or removed while its message loop
    /// runs (until Ctrl+C).
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: ShellExample <path>");
                return 1;
            }

            var file = new ShellFileInfo(args[0]);
            Console.WriteLine($"{args[0]}: {file.DisplayName}, {file.TypeName}");

            var tray = new ShellTray();
            tray.ShellNotifyIconAdded += icon => Print("added", icon);
            tray.ShellNotifyIconUpdated += icon => Print("changed", icon);
            tray.ShellNotifyIconRemoved += icon => Print("removed", icon);
            tray.Install();
            Console.WriteLine("tray installed, Ctrl+C ends");
            // The tray window's messages, and so the icons, come through this thread's loop.
            Application.Run();
            return 0;
        }

        static void Print(string change, IShellNotifyIcon icon)
        {
            var notifyIcon = (ShellNotifyIcon)icon;
            Console.WriteLine($"{change}: window 0x{notifyIcon.Hwnd:X}, tooltip {notifyIcon.ToolTip}");
        }
    }
}
