using System.Windows;
using System.Windows.Interop;

namespace Gizmo.Client.UI.ViewModels
{
    /// <summary>
    /// A view model that owns its window. The window is reached through its own dispatcher, so the members may be
    /// called from any thread; closing only hides it, so it can be shown again.
    /// </summary>
    public abstract class NotifyWindowViewModelBase : SharedLib.PropertyChangedBase
    {
        private readonly Window _window;

        protected NotifyWindowViewModelBase(Window window)
        {
            _window = window;
        }

        protected Window Window => _window;

        /// <summary>
        /// The window's handle, created if the window has not been shown yet.
        /// </summary>
        public nint WindowHandle => _window.Dispatcher.Invoke(() => new WindowInteropHelper(_window).EnsureHandle());

        public void Show() => _window.Dispatcher.Invoke(_window.Show);

        public void Close() => _window.Dispatcher.Invoke(_window.Hide);
    }
}
