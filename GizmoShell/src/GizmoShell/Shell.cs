using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Win32API.Headers.WinUser.Enumerations;
using Win32API.Headers.WinUser.Structures;
using Win32API.Modules;

namespace GizmoShell
{
    /// <summary>
    /// Process-wide shell helpers: window owners, the Explorer taskbars and the user's idle time.
    /// </summary>
    public static class Shell
    {
        const string EXPLORER_TRAY_CLASS_NAME = "Shell_TrayWnd";
        const string EXPLORER_SECONDARY_TRAY_CLASS_NAME = "Shell_SecondaryTrayWnd";

        /// <summary>
        /// The module handle of the process, used as the instance of the windows this library creates.
        /// </summary>
        public static IntPtr ModuleHandle
        {
            get { return Kernel32.GetModuleHandle(null); }
        }

        /// <summary>
        /// True while a shell owns the desktop window, which is the case whenever Explorer runs as the shell.
        /// </summary>
        public static bool IsExplorerShellRunning
        {
            get { return User32.GetShellWindow() != IntPtr.Zero; }
        }

        /// <summary>
        /// Time elapsed since the last keyboard or mouse input of the session.
        /// </summary>
        public static TimeSpan LastUserInput
        {
            get
            {
                var info = new LASTINPUTINFO() { cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO)) };
                if (!User32.GetLastInputInfo(ref info))
                {
                    ThrowLastException();
                }
                return TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.dwTime));
            }
        }

        public static void ThrowLastException()
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        public static int GetWindowProcessId(IntPtr hwnd)
        {
            int processId;
            User32.GetWindowThreadProcessId(hwnd, out processId);
            return processId;
        }

        /// <summary>
        /// Returns null when the window has no owner or the owner has exited.
        /// </summary>
        public static Process GetWindowProcess(IntPtr hwnd)
        {
            int processId = GetWindowProcessId(hwnd);
            if (processId == 0)
            {
                return null;
            }
            try
            {
                return Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Whether a taskbar window of another process (Explorer's) exists; a ShellTray of this process does not count.
        /// </summary>
        public static bool IsExploreTrayWindowCreated()
        {
            return FindExplorerWindows(EXPLORER_TRAY_CLASS_NAME).Any();
        }

        /// <summary>
        /// Shows Explorer's taskbar and, with includeSecondary, its taskbars on the other screens.
        /// Returns whether any taskbar was found.
        /// </summary>
        public static bool TryShowExplorerWindows(bool includeSecondary)
        {
            return SetExplorerWindowsVisible(SW.SW_SHOW, includeSecondary);
        }

        /// <summary>
        /// Hides Explorer's taskbar and, with includeSecondary, its taskbars on the other screens.
        /// Returns whether any taskbar was found.
        /// </summary>
        public static bool TryHideExplorerWindows(bool includeSecondary)
        {
            return SetExplorerWindowsVisible(SW.SW_HIDE, includeSecondary);
        }

        /// <summary>
        /// Starts Explorer, which becomes the shell when no other shell is running.
        /// </summary>
        public static void StartDefault()
        {
            Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe"))?.Dispose();
        }

        static bool SetExplorerWindowsVisible(SW command, bool includeSecondary)
        {
            IEnumerable<IntPtr> windows = FindExplorerWindows(EXPLORER_TRAY_CLASS_NAME);
            if (includeSecondary)
            {
                windows = windows.Concat(FindExplorerWindows(EXPLORER_SECONDARY_TRAY_CLASS_NAME));
            }

            bool found = false;
            foreach (IntPtr hwnd in windows.ToList())
            {
                User32.ShowWindow(hwnd, (int)command);
                found = true;
            }
            return found;
        }

        static IEnumerable<IntPtr> FindExplorerWindows(string className)
        {
            int ownProcessId = Environment.ProcessId;
            IntPtr hwnd = IntPtr.Zero;
            while ((hwnd = User32.FindWindowEx(IntPtr.Zero, hwnd, className, null)) != IntPtr.Zero)
            {
                if (GetWindowProcessId(hwnd) != ownProcessId)
                {
                    yield return hwnd;
                }
            }
        }
    }
}
