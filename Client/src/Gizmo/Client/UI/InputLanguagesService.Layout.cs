using Gizmo.UI;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Gizmo.Client.UI
{
    public sealed partial class InputLanguagesService
    {
        /// <summary>
        /// Class of the web view's window that takes the keyboard input.
        /// </summary>
        private const string WEB_VIEW_WINDOW_CLASS_NAME = "Chrome_RenderWidgetHostHWND";

        /// <summary>
        /// Follows the keyboard layout of the focused window while that window is the host's web view: a new
        /// layout becomes the current input language and raises the change. A tick that finds the last one still
        /// running is skipped.
        /// </summary>
        private void TimerCallback(object? state)
        {
            if (!Monitor.TryEnter(_lock))
                return;

            try
            {
                var info = new GUITHREADINFO { cbSize = Marshal.SizeOf<GUITHREADINFO>() };
                if (!GetGUIThreadInfo(0, ref info) || info.hwndFocus == nint.Zero)
                    return;

                _focusedWindowClassName.Clear();
                GetClassName(info.hwndFocus, _focusedWindowClassName, _focusedWindowClassName.Capacity);
                if (_focusedWindowClassName.ToString() != WEB_VIEW_WINDOW_CLASS_NAME)
                    return;

                uint threadId = Win32API.Modules.User32.GetWindowThreadProcessId(info.hwndFocus, out int processId);
                if (_serviceProvider?.GetService<IHostWindow>()?.IsWebViewProcessId(processId) != true)
                    return;

                nint keyboardLayout = GetKeyboardLayout(threadId);
                if (keyboardLayout == _currentKeyboardLayout)
                    return;

                _currentKeyboardLayout = keyboardLayout;
                // The low word of a keyboard layout is its language identifier.
                _cultureInfo = CultureInfo.GetCultureInfo((int)(keyboardLayout & 0xFFFF));
                LangauageChange?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not read the current input language.");
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct GUITHREADINFO
        {
            public int cbSize;
            public int flags;
            public nint hwndActive;
            public nint hwndFocus;
            public nint hwndCapture;
            public nint hwndMenuOwner;
            public nint hwndMoveSize;
            public nint hwndCaret;
            public Win32API.Headers.RECT rcCaret;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetGUIThreadInfo(uint idThread, ref GUITHREADINFO pgui);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(nint hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern nint GetKeyboardLayout(uint idThread);
    }
}
