/*
 * Collects top-level windows from EnumWindows, optionally filtered by owning process id and by
 * visibility, either as raw handles or wrapped in WindowInfo. Each method builds its list inside
 * the callback and returns it after the enumeration ends. If EnumWindows reports failure, a
 * Win32Exception with the last Win32 error replaces the result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Win32API.Modules;

namespace GizmoShell
{
    /// <summary>
    /// Keeps no state between calls. Every method starts a fresh enumeration.
    /// </summary>
    public static class WindowEnumerator
    {
        /// <summary>
        /// Method that returns a window info for every visible window of the specified process.
        /// </summary>
        /// <returns>An enumerable list that contains window infos.</returns>
        public static IEnumerable<WindowInfo> ListVisibleWindows(int processId)
        {
            var windowList = new List<WindowInfo>();
            // The callback returns true for every window, so the enumeration visits all top-level
            // windows and keeps no early stop.
            if (!User32.EnumWindows((hWnd, param) =>
            {
                if (User32.IsWindowVisible(hWnd))
                {
                    int procId;
                    // Only the process id written to procId is used; the returned thread id is
                    // ignored.
                    User32.GetWindowThreadProcessId(hWnd, out procId);
                    if (procId == processId)
                    {
                        windowList.Add(new WindowInfo(hWnd));
                    }
                }
                return true;
            }, IntPtr.Zero))
            {
                // On failure the caller gets an exception instead of a partly filled list.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return windowList;
        }

        /// <summary>
        /// Same filter by process as ListVisibleWindows, but hidden windows are included.
        /// </summary>
        public static IEnumerable<WindowInfo> ListWindows(int processId)
        {
            var windowList = new List<WindowInfo>();
            if (!User32.EnumWindows((hWnd, param) =>
            {
                int procId;
                User32.GetWindowThreadProcessId(hWnd, out procId);
                if (procId == processId)
                {
                    windowList.Add(new WindowInfo(hWnd));
                }
                return true;
            }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return windowList;
        }
        /// <summary>
        /// Method that returns a HANDLE for a single process.
        /// This will return all windows related to a single process, including windows owned by other windows.
        /// </summary>
        /// <returns>An enumerable list that contains windows handles.</returns>
        public static IEnumerable<IntPtr> ListHandles(int processId)
        {
            // The process is checked for every window, without a visibility test, and raw handles
            // are returned instead of WindowInfo objects.
            var windowList = new List<IntPtr>();
            if (!User32.EnumWindows((hWnd, param) =>
            {
                int procId;
                User32.GetWindowThreadProcessId(hWnd, out procId);

                if (procId == processId)
                {
                    windowList.Add(hWnd);
                }
                return true;
            }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return windowList;

        }

        /// <summary>
        /// Visibility is tested first, so the process id is looked up only for visible windows.
        /// </summary>
        public static IEnumerable<IntPtr> ListVisibleHandles(int processId)
        {
            var windowList = new List<IntPtr>();

            if (!User32.EnumWindows((hWnd, param) =>
            {
                if (User32.IsWindowVisible(hWnd))
                {
                    int procId;
                    User32.GetWindowThreadProcessId(hWnd, out procId);
                    if (procId == processId)
                    {
                        windowList.Add(hWnd);
                    }
                }
                return true;
            }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return windowList;
        }
        /// <summary>
        /// Returns a list of visible windows owned by any process
        /// </summary>
        public static IEnumerable<IntPtr> ListVisibleHandles()
        {
            // No process filter: every visible top-level window is returned, whatever process owns
            // it.
            var handleList = new List<IntPtr>();
            if (!User32.EnumWindows((hwnd, param) =>
            {
                if (User32.IsWindowVisible(hwnd))
                {
                    handleList.Add(hwnd);
                }
                return true;
            }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handleList;
        }
        /// <summary>
        /// Returns all windows that have an handle
        /// </summary>
        public static IEnumerable<IntPtr> ListHandles()
        {
            // Every window the enumeration reports is added, hidden or visible.
            var handleList = new List<IntPtr>();
            if (!User32.EnumWindows((hwnd, param) =>
            {
                handleList.Add(hwnd);
                return true;
            }, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return handleList;
        }
    }
}
