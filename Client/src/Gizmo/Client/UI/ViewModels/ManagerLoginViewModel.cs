using Client;

namespace Gizmo.Client.UI.ViewModels
{
    /// <summary>
    /// The view model of the manager's login window.
    /// </summary>
    public sealed class ManagerLoginViewModel : ClientNotifyWindowViewModelBase
    {
        public ManagerLoginViewModel(GizmoClient client, ManagerUI window) : base(client, window)
        {
        }
    }
}
