/*
 * Abstract notify-window view model that passes the window to its base and exposes the GizmoClient
 * it was given as Client.
 */
using Client;

using System.Windows;

namespace Gizmo.Client.UI.ViewModels
{
    public abstract class ClientNotifyWindowViewModelBase : NotifyWindowViewModelBase
    {
        private readonly GizmoClient _client;
        public ClientNotifyWindowViewModelBase(GizmoClient client,
        Window window) : base(window)
        {
            _client = client;
        }

        public GizmoClient Client => _client;
    }
}
