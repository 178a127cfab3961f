using Gizmo.UI;

namespace Gizmo.Client.UI;

/// <summary>
/// The UI's host for notifications; the UI asks nothing more of it than to be there.
/// </summary>
public sealed class NotificationsHost : INotificationsHost
{
}
