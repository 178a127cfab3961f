using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace GizmoShell
{
    /// <summary>
    /// Wrapper class for native windows.
    /// </summary>
    public class WindowEx : NativeWindow
    {
        /// <summary>
        /// Creates a new instance of <see cref="WindowEx"/>
        /// </summary>
        /// <param name="hwnd">The handle</param>
        public WindowEx(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                throw new ArgumentException("Invalid window handle.", "hwnd");
            }

            // Attaches to an existing window without creating one; a zero handle is rejected above
            // because it names no window.
            AssignHandle(hwnd);
        }

        public int ProcessId
        {
            get
            {
                // Looked up on every read rather than cached, so it reflects the window's current
                // owner.
                return Shell.GetWindowProcessId(Handle);
            }
        }

        public Process Process
        {
            get
            {
                return Shell.GetWindowProcess(Handle);
            }
        }
    }
}
