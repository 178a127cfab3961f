using Client;
using Gizmo.Client.Properties;

using System.Windows.Media;

namespace Gizmo.Client.UI.ViewModels
{
    /// <summary>
    /// What the client is doing while the splash is up.
    /// </summary>
    public enum ClientState
    {
        Starting,
        Login,
        OutOfOrder,
    }

    /// <summary>
    /// The splash shown while the client starts: its header tells the client's state, its footer the client's
    /// version.
    /// </summary>
    public sealed class ClientSplashWindowModel : ClientNotifyWindowViewModelBase
    {
        private readonly SplashWindow _window;
        private readonly TaskCompletionSource _continueTask = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private ClientState _state;

        public ClientSplashWindowModel(GizmoClient client, SplashWindow window) : base(client, window)
        {
            _window = window;
            _window.ContentRendered += (sender, e) => _continueTask.TrySetResult();
            _window.border.Background = new ImageBrush(Resources.Splash);
            _window.header_text.Text = Resources.StateStarting;
            _window.footer_text.Text = client.VersionInfo;
        }

        public ClientState State
        {
            get => _state;
            private set => SetProperty(ref _state, value);
        }

        /// <summary>
        /// Completes once the splash has been drawn for the first time; the start waits for it before it lets the
        /// splash go.
        /// </summary>
        public Task ContinueTask => _continueTask.Task;

        public void ShowLoginMenu() => ShowWithState(ClientState.Login);

        public void ShowWithState(ClientState state)
        {
            State = state;
            _window.Dispatcher.Invoke(() => _window.header_text.Text = state switch
            {
                ClientState.Login => Resources.StateLogin,
                ClientState.OutOfOrder => Resources.StateOutOfOrder,
                _ => Resources.StateStarting,
            });
            Show();
        }
    }
}
