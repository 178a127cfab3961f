using System;
using System.Drawing;
using Win32API.Headers;
using Win32API.Headers.WinUser.Enumerations;
using Win32API.Modules;

namespace GizmoShell
{
    /// <summary>
    /// A top-level or child window known by its handle.
    /// </summary>
    public class WindowInfo
    {
        protected WindowInfo()
        {
        }

        public WindowInfo(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle
        {
            get;
            protected set;
        }

        /// <summary>
        /// The window's screen rectangle, empty when it cannot be read.
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                RECT rect;
                if (!User32.GetWindowRect(Handle, out rect))
                {
                    return Rectangle.Empty;
                }
                return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
            }
        }

        /// <summary>
        /// Sends WM_CLOSE and returns whether the window is gone afterwards.
        /// </summary>
        public bool Close()
        {
            User32.SendMessage(Handle, (uint)WM.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            return !User32.IsWindow(Handle);
        }

        /// <summary>
        /// DestroyWindow; it succeeds only on the thread that created the window.
        /// </summary>
        public bool Destroy()
        {
            return User32.DestroyWindow(Handle);
        }
    }
}
